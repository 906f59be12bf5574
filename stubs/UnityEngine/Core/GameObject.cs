// Part of the engine stand-in: UnityEngine.GameObject, a node of the scene that holds components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal Transform m_transform;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components) : this(name, true, components) { }

		internal GameObject(string name, bool active, Type[] components, Type transformType = null)
		{
			this.name = name;
			m_activeSelf = active;
			if (transformType == null && components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0)
				transformType = typeof(RectTransform);
			m_transform = (Transform)CreateComponent(transformType ?? typeof(Transform));
			if (components != null)
				foreach (Type t in components)
					if (!typeof(Transform).IsAssignableFrom(t))
						AddComponent(t);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		public int layer { get; set; }
		public bool isStatic { get; set; }

		public string tag
		{
			get { return m_tag; }
			// Any string is taken as a tag here, with null stored as "Untagged"; the engine
			// accepts only tags defined in the project and throws for others.
			set { m_tag = value ?? "Untagged"; }
		}

		public bool activeSelf => m_activeSelf;

		public bool active => activeInHierarchy;

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf)
						return false;
				return !m_destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed)
				return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (was != activeInHierarchy)
				HierarchyActiveChanged(!was);
		}

		// Sends the activation change to every component below whose own active flag does not hide it.
		internal void HierarchyActiveChanged(bool active)
		{
			foreach (Component c in m_components.ToArray())
				if (!c.m_destroyed)
					c.OnHierarchyActiveChanged(active);
			foreach (Transform child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf)
					child.m_gameObject.HierarchyActiveChanged(active);
		}

		Component CreateComponent(Type type)
		{
			GameObject previous = Component.ms_pendingOwner;
			Component.ms_pendingOwner = this;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			finally
			{
				Component.ms_pendingOwner = previous;
			}
			c.m_gameObject = this;
			m_components.Add(c);
			return c;
		}

		// Adds the component without the components it requires and without messages (for the copy of Instantiate).
		internal Component AddComponentRaw(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
				return m_transform;
			return CreateComponent(type);
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_transform))
					return null;
				Transform old = m_transform;
				m_components.Remove(old);
				Transform t = (Transform)CreateComponent(componentType);
				m_components.Remove(t);
				m_components.Insert(0, t);
				t.TakeOver(old);
				m_transform = t;
				old.m_destroyed = true;
				ms_live.Remove(old.m_instanceId);
				return t;
			}
			// Only the first type named by each RequireComponent is added here; the engine also
			// adds the second and third types that the attribute can name.
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			// No [DisallowMultipleComponent] check is made here, so a second component of such a
			// type is added; the engine refuses to add it.
			Component c = CreateComponent(componentType);
			if (activeInHierarchy)
				c.OnHierarchyActiveChanged(true);
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && c.GetType().Name == type)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<Component> r = new List<Component>();
			Collect(typeof(T), false, false, r);
			return Cast<T>(r.ToArray());
		}

		void Collect(Type type, bool children, bool includeInactive, List<Component> into)
		{
			if (!includeInactive && children && !activeInHierarchy)
				return;
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					into.Add(c);
			if (children)
				foreach (Transform child in m_transform.m_children)
					child.m_gameObject.Collect(type, true, includeInactive, into);
		}

		static T[] Cast<T>(Component[] all)
		{
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
				r[i] = (T)(object)all[i];
			return r;
		}

		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

		Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return null;
			Component c = GetComponent(type);
			if (c != null)
				return c;
			foreach (Transform child in m_transform.m_children)
			{
				c = child.m_gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

		Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> r = new List<Component>();
			Collect(type, true, includeInactive, r);
			return r.ToArray();
		}

		public T[] GetComponentsInChildren<T>() => Cast<T>(GetComponentsInChildren(typeof(T), false));
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy)
					continue;
				Component c = t.m_gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

		// Messages by name, to every script of the game object (public or not, with no or one parameter).
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// Delivery here ignores whether the game object is active; the engine does not send
			// messages to inactive objects.
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName)
		{
			if (!Broadcast(methodName, null))
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object parameter)
		{
			if (!activeInHierarchy)
				return false;
			bool any = Deliver(methodName, parameter);
			foreach (Transform child in m_transform.m_children.ToArray())
				any |= child.m_gameObject.Broadcast(methodName, parameter);
			return any;
		}

		bool Deliver(string methodName, object value)
		{
			bool any = false;
			foreach (Component c in m_components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || c.m_destroyed)
					continue;
				MethodInfo m = Messages.FindWithArgument(c.GetType(), methodName, value);
				if (m == null)
					continue;
				any = true;
				Messages.Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}

		// Finds.
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in AllLive())
					if (go.m_transform.m_parent == null && go.name == parts[0] && go.activeInHierarchy)
					{
						Transform t = parts.Length > 1 ? go.m_transform.Find(parts[1]) : go.m_transform;
						if (t != null && t.gameObject.activeInHierarchy)
							return t.gameObject;
					}
				return null;
			}
			foreach (GameObject go in AllLive())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag the project does not define gives an empty array here; the engine throws for
			// it.
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject go in AllLive())
				if (go.m_tag == tag && go.activeInHierarchy)
					r.Add(go);
			return r.ToArray();
		}

		internal static List<GameObject> AllLive() => Live(typeof(GameObject)).ConvertAll(o => (GameObject)o);

		// A primitive comes with its mesh, renderer and collider (all plain here).
		public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));

		// Destroying the game object: its scripts get OnDisable and OnDestroy, its children go with it.
		internal override void DestroyNow()
		{
			if (m_destroyed)
				return;
			if (activeInHierarchy)
				HierarchyActiveChanged(false);
			DestroyTree();
			m_transform.m_parent?.m_children.Remove(m_transform);
			m_transform.m_parent = null;
		}

		void DestroyTree()
		{
			foreach (Component c in m_components.ToArray())
				c.SendDestroyMessages();
			foreach (Transform child in m_transform.m_children.ToArray())
				child.m_gameObject.DestroyTree();
			foreach (Component c in m_components)
			{
				c.m_destroyed = true;
				ms_live.Remove(c.m_instanceId);
			}
			base.DestroyNow();
		}
	}
}
