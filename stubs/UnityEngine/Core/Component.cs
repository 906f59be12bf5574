// Part of the engine stand-in: UnityEngine.Component, a part of a game object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[ThreadStatic] internal static GameObject ms_pendingOwner;
		internal GameObject m_gameObject;

		public Component()
		{
			m_gameObject = ms_pendingOwner;
			ms_pendingOwner = null;
		}

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.transform;

		public override string name
		{
			get { return m_gameObject != null ? m_gameObject.name : base.name; }
			set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		/// <summary>
		/// Any string is compared here, and a tag the project does not define just gives false; the
		/// engine reports an undefined tag as an error.
		/// </summary>
		public bool CompareTag(string tag) => m_gameObject.tag == tag;

		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public Component GetComponent(string type) => m_gameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(List<T> results) => m_gameObject.GetComponentsInChildren(results);
		public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);

		// Called by the game object when it becomes active or inactive in the hierarchy.
		internal virtual void OnHierarchyActiveChanged(bool active) { }

		// Destroying the component alone; the game object takes care of it when it is destroyed as a whole.
		internal override void DestroyNow()
		{
			if (m_destroyed)
				return;
			if (this is Transform && m_gameObject != null && !m_gameObject.m_destroyed)
			{
				Debug.LogError("Can't destroy Transform component of '" + name + "'.");
				return;
			}
			SendDestroyMessages();
			m_gameObject?.m_components.Remove(this);
			base.DestroyNow();
		}

		internal virtual void SendDestroyMessages() { }
	}
}
