// Part of the engine stand-in: UnityEngine.UI.InputField. Setting text (cut to characterLimit) fires
// onValueChange when it changes; the field is focused while activated, and leaving it fires onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, ISelectHandler, IDeselectHandler
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		string m_Text = "";
		int m_CharacterLimit;
		bool m_Focused;
		Graphic m_Placeholder;
		readonly OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		readonly SubmitEvent m_OnEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
					v = v.Substring(0, m_CharacterLimit);
				if (v == m_Text)
					return;
				m_Text = v;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		// A limit of 0 means no limit; it applies to text set afterwards.
		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set { m_CharacterLimit = value < 0 ? 0 : value; }
		}

		public Graphic placeholder
		{
			get { return m_Placeholder; }
			set { m_Placeholder = value; }
		}

		public OnChangeEvent onValueChange
		{
			get { return m_OnValueChanged; }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
		}

		public bool isFocused
		{
			get { return m_Focused; }
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_Focused = true;
		}

		public void DeactivateInputField()
		{
			if (!m_Focused)
				return;
			m_Focused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			ActivateInputField();
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
		}
	}
}
