// Part of the engine stand-in: UnityEngine.Object, the base of every engine object, with the engine's null rule
// (a destroyed object compares equal to null), Destroy at the end of the frame, Instantiate as a copy and the finds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int ms_nextId;
		internal static readonly Dictionary<int, Object> ms_live = new Dictionary<int, Object>();

		internal int m_instanceId;
		internal bool m_destroyed;
		string m_name = "";

		public Object()
		{
			m_instanceId = ++ms_nextId;
			ms_live[m_instanceId] = this;
		}

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => m_instanceId;

		public override int GetHashCode() => m_instanceId;

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, other as Object);
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool IsNull(Object o) => (object)o == null || o.m_destroyed;

		static bool CompareBaseObjects(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static implicit operator bool(Object exists) => !IsNull(exists);
		public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
		public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

		// Destroy: the object goes at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				EngineLoop.QueueDestroy(obj);
		}

		public static void DestroyObject(Object obj) => Destroy(obj);

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
				obj.DestroyNow();
		}

		// What destroying this object does; GameObject and Component add their part.
		internal virtual void DestroyNow()
		{
			m_destroyed = true;
			ms_live.Remove(m_instanceId);
		}

		// A copy of a plain object: the same fields, a new identity.
		internal virtual Object CloneObject(Dictionary<Object, Object> map)
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = ++ms_nextId;
			ms_live[copy.m_instanceId] = copy;
			map[this] = copy;
			return copy;
		}

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, Tuple.Create(position, rotation));
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation, null);

		// The live objects of the type, active or not.
		internal static List<Object> Live(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in ms_live.Values)
				if (!o.m_destroyed && type.IsInstanceOfType(o))
					found.Add(o);
			return found;
		}

		// The finds see live objects; components and game objects only when their game object is active.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Live(type);
			found.RemoveAll(o => (o is GameObject go && !go.activeInHierarchy) || (o is Component c && (c.gameObject == null || !c.gameObject.activeInHierarchy)));
			// As the engine, the array is of the asked type, so callers may cast it ("as GraphNode[]").
			Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}
}
