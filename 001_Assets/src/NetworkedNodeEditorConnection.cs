/*
 * Editor handle for one ConnectionChain waypoint in a doubly linked list. On destroy it joins its
 * neighbours, so GetEditingPoints skips the removed handle.
 */
#pragma warning disable 168
#pragma warning disable 219

using UnityEngine;

[ExecuteInEditMode]
public class NetworkedNodeEditorConnection : MonoBehaviour
{
	public NetworkedNode.ConnectionChain m_Owner;
	public NetworkedNodeEditorConnection m_Prev;
	public NetworkedNodeEditorConnection m_Next;
	void Start ()
	{
		if(this.GetComponent<Icon>() == null)
		{
			var i = gameObject.AddComponent(typeof(Icon)) as Icon;
			i.m_icon = "NetworkedNodeConnection.png";
		}
		
	}
	void OnDestroy()
	{
		if(this.m_Next != null)
		{
			m_Next.m_Prev = m_Prev;
		}
		if(this.m_Prev != null)
		{
			m_Prev.m_Next = m_Next;
		}
	}
}
