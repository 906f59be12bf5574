/*
 * Holds a save slot's title, id, empty flag and autosave flag, all fixed at construction and
 * exposed only through read-only properties.
 */
using UnityEngine;

public class SaveSlotInfo
{
	protected string m_Title;
	protected int m_SlotId;
	protected bool m_Empty;
	protected bool m_IsAutoSave;

	public SaveSlotInfo(string title, int slotId, bool empty, bool isAutoSave)
	{
		m_Title = title;
		m_SlotId = slotId;
		m_Empty = empty;
		m_IsAutoSave = isAutoSave;
	}

	public bool Empty
	{
		get
		{
			return m_Empty;
		}
	}

	public bool IsAutoSave
	{
		get
		{
			return m_IsAutoSave;
		}
	}

	public int SlotId
	{
		get
		{
			return m_SlotId;
		}
	}

	public string Title
	{
		get
		{
			return m_Title;
		}
	}
}
