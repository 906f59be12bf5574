// Part of the engine stand-in: the copy that Instantiate makes. A game object is copied with its children and
// components; the scripts' serialized fields (public or [SerializeField]) are copied, and references to objects
// inside the copied hierarchy are pointed at their copies, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly object ms_skip = new object();

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			if (source == null)
			{
				Object copy = original.CloneObject(map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CopyTree(source, map, pairs);
			root.m_activeSelf = false;
			foreach (KeyValuePair<Component, Component> p in pairs)
				CopyFields(p.Key, p.Value, map);
			root.name = source.name + "(Clone)";
			if (placement != null)
			{
				root.transform.SetParent(parent, false);
				root.transform.position = placement.Item1;
				root.transform.rotation = placement.Item2;
			}
			else if (parent != null)
				root.transform.SetParent(parent, worldPositionStays);
			root.m_activeSelf = source.m_activeSelf;
			if (root.activeInHierarchy)
				root.HierarchyActiveChanged(true);
			return map[original];
		}

		// The copy is built inactive so that no message goes out before every field is in place.
		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name, false, null, source.transform.GetType());
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			map[source] = copy;
			copy.transform.CopyFrom(source.transform);
			map[source.transform] = copy.transform;
			foreach (Component c in source.m_components)
				if (!(c is Transform) && !c.m_destroyed)
				{
					Component d = copy.AddComponentRaw(c.GetType());
					map[c] = d;
					pairs.Add(new KeyValuePair<Component, Component>(c, d));
				}
			foreach (Transform child in source.transform.m_children)
			{
				GameObject cc = CopyTree(child.m_gameObject, map, pairs);
				cc.transform.m_parent = copy.transform;
				copy.transform.m_children.Add(cc.transform);
			}
			copy.m_activeSelf = source.m_activeSelf;
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b)
				((Behaviour)to).m_enabled = b.m_enabled;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || (!engineType && !IsSerialized(f)))
						continue;
					object v = CopyValue(f.GetValue(from), map, engineType, 0);
					if (v != ms_skip)
						f.SetValue(to, v);
				}
			}
		}

		static bool IsSerialized(FieldInfo f) => (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

		// A serialized value: engine objects are remapped, arrays, lists and [Serializable] classes are copied deep;
		// anything else the engine would not serialize keeps the new object's own value.
		static object CopyValue(object v, Dictionary<Object, Object> map, bool shallowOthers, int depth)
		{
			// A null array, list or [Serializable] class value stays null in the copy here,
			// whereas the engine's serializer, which Instantiate goes through, gives such fields
			// an empty array or list or a new instance.
			if (v == null)
				return null;
			if (v is Object o)
				return map.TryGetValue(o, out Object r) ? r : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string)
				return v;
			if (depth < 7)
			{
				if (v is Array a && a.Rank == 1)
				{
					Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
					{
						object e = CopyValue(a.GetValue(i), map, true, depth + 1);
						copy.SetValue(e == ms_skip ? a.GetValue(i) : e, i);
					}
					return copy;
				}
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				{
					IList copy = (IList)Activator.CreateInstance(t);
					foreach (object item in (IList)v)
					{
						object e = CopyValue(item, map, true, depth + 1);
						copy.Add(e == ms_skip ? item : e);
					}
					return copy;
				}
				if ((t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly)
				{
					// The copy is built from the value's runtime type, so a derived instance keeps
					// its own fields here; the engine builds the field's declared type unless the
					// field has [SerializeReference], which drops the derived part.
					object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
						? Activator.CreateInstance(t, true)
						: RuntimeHelpers.GetUninitializedObject(t);
					for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
						foreach (FieldInfo f in bt.GetFields(Fields))
						{
							if (f.IsInitOnly || !IsSerialized(f))
								continue;
							object e = CopyValue(f.GetValue(v), map, false, depth + 1);
							if (e != ms_skip)
								f.SetValue(copy, e);
						}
					return copy;
				}
			}
			return shallowOthers ? v : ms_skip;
		}
	}
}
