/*
 * Passes one AI entity assignment on to child IAiUiElement components. The children are collected
 * once in Awake, and each change, as well as Awake itself, pushes the current entity to every
 * collected child.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class AiParentUiElement : MonoBehaviour, IAiUiElement
{
	[Tooltip("Search all children for IAiUiElements or only immediate children")]
	public bool m_ImmediateOnly = true;

	protected List<IAiUiElement> m_Children;

	protected AIEntity m_AIEntity;

	public AIEntity AIEntity
	{
		get
		{
			return m_AIEntity;
		}
		set
		{
			if (AIEntity != value)
			{
				m_AIEntity = value;
				OnAIEntityChanged();
			}
		}
	}

	private void Awake()
	{
		m_Children = gameObject.GetInterfacesInChildren<IAiUiElement>(true, m_ImmediateOnly).ToList();
		// The search can include this component itself, so it is removed to leave only the other
		// elements.
		m_Children.Remove(this);
		OnAIEntityChanged();
	}

	private void OnAIEntityChanged()
	{
		// The list is null before Awake, so an entity set earlier is only stored and is delivered
		// when Awake runs.
		if (m_Children != null)
		{
			foreach (IAiUiElement item in m_Children)
			{
				item.AIEntity = AIEntity;
			}
		}
	}
}
