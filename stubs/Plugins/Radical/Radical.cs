// Stand-in for Unity Serializer's Radical helpers: small operations on game objects. They do their work for real
// on the engine stand-in's objects.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Radical
{
	// The first component of the game object that implements T, or null.
	public static T GetInterface<T>(GameObject go) where T : class
	{
		return go.GetComponent<T>();
	}

	// Every component of the game object that implements T, in component order.
	public static List<T> GetInterfaces<T>(GameObject go) where T : class
	{
		return new List<T>(go.GetComponents<T>());
	}

	// Destroys the game object's component of that type, if it has one.
	public static void RemoveComponent(GameObject go, Type type)
	{
		Component component = go.GetComponent(type);
		if (component != null)
			Object.Destroy(component);
	}

	public static void SetParent(GameObject child, GameObject parent)
	{
		child.transform.parent = parent.transform;
	}

	// Makes a copy of the prefab as a child of parent, keeping the prefab's local placement, and returns it.
	public static GameObject AddChild(GameObject parent, Transform prefab)
	{
		return Object.Instantiate(prefab, parent.transform, false).gameObject;
	}

	public static void DestroyChildren(Transform parent)
	{
		foreach (Transform child in parent)
			Object.Destroy(child.gameObject);
	}

	// The names of the game object and its parents, from the root down, joined by '/'.
	public static string GetFullName(GameObject go)
	{
		string fullName = go.name;
		for (Transform parent = go.transform.parent; parent != null; parent = parent.parent)
			fullName = parent.name + "/" + fullName;
		return fullName;
	}
}
