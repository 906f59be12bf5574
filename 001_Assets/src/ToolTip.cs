using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Assets.Scripts;
using Assets.Scripts.ui;
using System.Collections.Generic;

/**
 * Adds tool tip to any component (that has and image component)
 */
public class ToolTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[Tooltip("Tool tip text (empty string = query object for tool tip text")]
	public string m_ToolTipText;

	[Tooltip("GameObject to search for ToolTipQuery null = attached object")]
	public GameObject m_QueryObject;														// query object to look for IToolTipQuery on

	[Tooltip("Delay before tool tip displays seconds")]
	public float m_ToolTipDelay = 0.4f;	// delay before showing tooltip

	[Tooltip("Localise text specified in ToolTipText field")]
	public bool m_AutoLocalise;

	public IToolTipQuery[] m_ToolTipQuery;													// list of query components

	protected ToolTipUi m_ToolTipUI;
	protected string m_ToolTipTextToken;													// raw text for localisation translation

	/**
	 * Get tool tip UI
	 */
	private ToolTipUi ToolTipUi
	{
		// Fetched lazily, and refetched after HideToolTip destroys it.
		get
		{
			if (m_ToolTipUI == null)														// see if we have tool tip component in scene
			{
				m_ToolTipUI = Manager.GetUIManager().GetToolTipUi(true);
			}

			return m_ToolTipUI;
		}
	}

	//====================================================================================
	/**
	 * Access to tool tip delay
	 */
	public float ToolTipDelay
	{
		get { return m_ToolTipDelay; }
		set { m_ToolTipDelay = value; }
	}
	//====================================================================================
	/**
	 * Access to query object (object to search for IToolTipQuery interface
	 */
	public GameObject QueryObject
	{
		get { return m_QueryObject; }
		set
		{
			m_QueryObject = value;
			UpdateQueryObjects();
		}
	}
	//====================================================================================
	/**
	 * Lookup query object for IToolTipQuery interface
	 */
	private void UpdateQueryObjects()
	{
		if (m_QueryObject != null)
		{
			m_ToolTipQuery = m_QueryObject.GetInterfaces<IToolTipQuery>();						// there can be multiple
		}
	}
	//====================================================================================
	/**
	 * Initialise
	 */
	private void Start()
	{
		// The raw field becomes the lookup token, and the text is re-read whenever the language
		// changes.
		if (!string.IsNullOrEmpty(m_ToolTipText) && m_AutoLocalise)							// localise if not empty string & auto adjust is set
		{
			m_ToolTipTextToken = m_ToolTipText;
			TextManager.LanguageChangedEvent += UpdateToolTipTextValue;
			UpdateToolTipTextValue();
		}

		// Setting through the property also runs the interface lookup.
		if (QueryObject == null)															// no query object so search for tool tip here
		{
			QueryObject = this.gameObject;
		}
		else																				// user specified tool tip object so search for it
		{
			UpdateQueryObjects();
		}

		// Selectable mouse events show and hide the tooltip too, alongside pointer events.
		Selectable selectable = this.GetComponentInChildren<Selectable>();
		if (selectable != null)
		{
			selectable.OnSelectableMouseEnter += OnSelectableMouseEnter;
			selectable.OnSelectableMouseExit += OnSelectableMouseExit;
		}
	}
	//====================================================================================
	/**
	 * Update tool tip text from localisation data table
	 */
	private void UpdateToolTipTextValue()
	{
		m_ToolTipText = TextManager.GetLoc(m_ToolTipTextToken, true, false);
	}
	//====================================================================================
	/**
	 * GetToolTipText
	 */
	protected string GetToolTipText()
	{
		// Query results are only used when no fixed text is set.
		if (string.IsNullOrEmpty(m_ToolTipText) && m_ToolTipQuery != null)					// tool tip text not set so query components added to object
		{
			string text = string.Empty;
			if (m_ToolTipQuery != null)
			{
				for (int i = 0; i < m_ToolTipQuery.Length; i++)
				{
					string toolTipText = m_ToolTipQuery[i].GetToolTipText(this.gameObject);
					if (!string.IsNullOrEmpty(toolTipText))									// query returned text, add it if any
					{
						text += toolTipText;
						// The separator is added by position, so an empty reply from a later query
						// can leave a trailing newline.
						if (i < m_ToolTipQuery.Length - 1)									// multiple query implementors add separator
						{
							text += "\n";
						}
					}
				}
			}

			return text;
		}

		return m_ToolTipText;																// have tool tip text, return it
	}
	//====================================================================================
	// onDisable
	//====================================================================================
	void OnDisable()
	{
		HideToolTip();
	}

	void OnDestroy()
	{
		TextManager.LanguageChangedEvent -= UpdateToolTipTextValue;
	}
	//====================================================================================
	// HideToolTip
	//====================================================================================
	void HideToolTip()
	{
		// Hiding destroys the tooltip object instead of hiding it.
		if (m_ToolTipUI != null)
		{
			Manager.Destroy(m_ToolTipUI.gameObject);
			m_ToolTipUI = null;
		}
	}
	//====================================================================================		
	/**
		* Display tool tip
		*/
	public void OnPointerEnter(PointerEventData eventData)
	{
		ShowToolTip();
	}

	public void OnSelectableMouseEnter(List<AIEntity> playersSelectedEntities)
	{
		ShowToolTip();
	}
	//====================================================================================		
	/**
 * Display tool tip
 */
	public void ShowToolTip()
	{
		string toolTipText = GetToolTipText();												// get tool tip text
		// Empty text shows nothing, so no tooltip object is created.
		if (!string.IsNullOrEmpty(toolTipText))												// have some show it
		{
			ToolTipUi.ShowToolTip(toolTipText, m_ToolTipDelay);
		}
	}
	//====================================================================================
	/**
	 * Hide tool tip
	 */
	public void OnSelectableMouseExit(List<AIEntity> playersSelectedEntities)
	{
		HideToolTip();
	}
	//====================================================================================
	/**
	 * Hide tool tip
	 */
	public void OnPointerExit(PointerEventData eventData)
	{
		HideToolTip();
	}
	//====================================================================================
	public bool Showing()
	{
		// Calling this can create a tooltip object when none exists.
		return ToolTipUi.IsVisible();
	}
}
