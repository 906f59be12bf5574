using System;
using System.Collections.Generic;
using Assets.Scripts.ui;
using UnityEngine;

/// <summary>
/// Makes an entity pickable by the player: the input control raycasts for it, selects and
/// deselects it, and hands it mouse hover. It belongs to the owner object above it (the one with
/// the UID), and a controllable one is registered with the input control as a player entity.
/// </summary>
public class Selectable : MonoBehaviour, ILoadSave
{
	[Tooltip("Object this selectable stands for (if \"none\" the object holding the UID above it)")]
	public Transform m_Owner;

	[NonSerialized]
	public UID m_UID;

	[NonSerialized]
	public AIEntity m_AIEntity;

	public event Action<bool> OnSelectedChanged;

	public event Action<List<AIEntity>> OnSelectableMouseEnter;

	public event Action<List<AIEntity>> OnSelectableMouseExit;

	private bool m_IsSelected;

	private bool m_IsControllable;

	public class SaveStateSelectable : SaveComponentBase
	{
		public bool m_IsControllable;

		public SaveStateSelectable() {}

		public SaveStateSelectable(Selectable parent)
		{
			m_IsControllable = parent.m_IsControllable;
		}
	}

	private void Awake()
	{
		m_UID = GetComponentInParent<UID>();
		m_AIEntity = GetComponentInParent<AIEntity>();
		if (m_Owner == null)
		{
			m_Owner = m_UID != null ? m_UID.transform : transform;
		}
	}

	/// <summary>
	/// Setting it registers the entity with the input control as a player entity, or removes it.
	/// </summary>
	public bool IsControllable
	{
		get
		{
			return m_IsControllable;
		}
		set
		{
			if (m_IsControllable == value)
			{
				return;
			}
			m_IsControllable = value;
			if (value)
			{
				Manager.GetInputControl().AddPlayerEntity(this);
			}
			else
			{
				Manager.GetInputControl().RemovePlayerEntity(this);
			}
		}
	}

	/// <summary>
	/// Drops control but leaves the entity in the input control's player entities.
	/// </summary>
	public void SetNotControllableButDontChangeIC()
	{
		m_IsControllable = false;
	}

	public bool m_IsIgnoringInput
	{
		get { return m_AIEntity != null && (m_AIEntity.m_IgnoreInput || m_AIEntity.m_IsIgnoringInput); }
	}

	public bool IsIgnoringInput(InputControl.ActionStateType actionStateType)
	{
		return m_IsIgnoringInput || (m_UID != null && m_UID.IsIgnoringInput(actionStateType));
	}

	/// <summary>
	/// Entities without an AI are never controlled by a player.
	/// </summary>
	public bool IsLocallyControlled()
	{
		return m_AIEntity != null && m_AIEntity.IsLocallyControlled();
	}

	public uint GetUID()
	{
		return m_UID.GetID();
	}

	public uint GetNID()
	{
		return m_UID.GetNID();
	}

	public bool IsSelected()
	{
		return m_IsSelected;
	}

	public void SetSelected(bool selected)
	{
		if (m_IsSelected == selected)
		{
			return;
		}
		m_IsSelected = selected;
		if (OnSelectedChanged != null)
		{
			OnSelectedChanged(selected);
		}
		// The info panel shows the selected entity (the UI manager leaves out the player's own).
		if (selected)
		{
			Manager.GetUIManager().OnEntitySelected(m_UID);
		}
		else
		{
			Manager.GetUIManager().OnEntityDeselected(m_UID);
		}
	}

	public void _OnMouseEnter(List<AIEntity> playersSelectedEntities)
	{
		if (OnSelectableMouseEnter != null)
		{
			OnSelectableMouseEnter(playersSelectedEntities);
		}
	}

	public void _OnMouseExit(List<AIEntity> playersSelectedEntities)
	{
		if (OnSelectableMouseExit != null)
		{
			OnSelectableMouseExit(playersSelectedEntities);
		}
	}

	/// <summary>
	/// Nothing reacts to the hover between enter and exit.
	/// </summary>
	public void _OnMouseOver(List<AIEntity> playersSelectedEntities)
	{
	}

	/// <summary>
	/// The query joins those of the tool tip that shows over this selectable, once.
	/// </summary>
	public void AddToolTipQuery(IToolTipQuery query)
	{
		ToolTip toolTip = GetComponentInParent<ToolTip>();
		if (toolTip == null || query == null)
		{
			return;
		}
		List<IToolTipQuery> queries = new List<IToolTipQuery>(toolTip.m_ToolTipQuery ?? new IToolTipQuery[0]);
		if (!queries.Contains(query))
		{
			queries.Add(query);
			toolTip.m_ToolTipQuery = queries.ToArray();
		}
	}

	public void RemoveToolTipQuery(IToolTipQuery query)
	{
		ToolTip toolTip = GetComponentInParent<ToolTip>();
		if (toolTip == null || toolTip.m_ToolTipQuery == null)
		{
			return;
		}
		List<IToolTipQuery> queries = new List<IToolTipQuery>(toolTip.m_ToolTipQuery);
		if (queries.Remove(query))
		{
			toolTip.m_ToolTipQuery = queries.ToArray();
		}
	}

	public void FromSave(SaveComponentBase _parent)
	{
		IsControllable = (_parent as SaveStateSelectable).m_IsControllable;
	}

	public SaveComponentBase CreateSave()
	{
		return new SaveStateSelectable(this);
	}
}
