/*
 * Connects the agent selector buttons and agent portraits under this object to an outside event
 * handler. Start makes this object the events target of every child button and portrait, so their
 * calls pass through here to the handler. The handler is taken from the assigned object in Awake
 * or set through AgentSelectorEvents. Each frame, every button is enabled or disabled through the
 * handler, and, with keyboard selection on, a held selection key counts as a selection.
 */
using UnityEngine;

namespace Assets.Scripts.ui.MainMenu {

	public class AgentSelectorPanelUi : MonoBehaviour, IAgentSelectorEvents {
		/// <summary>
		/// Awake takes this object's component that implements IAgentSelectorEvents as the handler;
		/// when this field is empty, the handler has to be set through the property.
		/// </summary>
		public GameObject m_AgentSelectorEventsObject;

		private AgentSelectorButton[] m_AgentSelectorButtons;
		private AgentPortraitUi[] m_AgentPortraits;

		private IAgentSelectorEvents m_AgentSelectorEvents;

		public bool m_EnableKeyboardSelect = true;
		
		public void Awake() {
			if (m_AgentSelectorEventsObject != null) {
				m_AgentSelectorEvents = m_AgentSelectorEventsObject.FindComponentAs<IAgentSelectorEvents>();
			}
		}

		public IAgentSelectorEvents AgentSelectorEvents {
			get { return m_AgentSelectorEvents; }
			set { m_AgentSelectorEvents = value; }
		}

		public bool EnableKeyboardSelect {
			get {
				return m_EnableKeyboardSelect;
			}
			set {
				m_EnableKeyboardSelect = value;
			}
		}

		private void Start() {
			m_AgentSelectorButtons = GetComponentsInChildren<AgentSelectorButton>();
			foreach (var agentSelectorButton in m_AgentSelectorButtons) {
				agentSelectorButton.AgentSelectorEvents = this;
			}

			m_AgentPortraits = GetComponentsInChildren<AgentPortraitUi>();
			foreach (var portraitUi in m_AgentPortraits) {
				portraitUi.AgentSelectorEvents = this;
			}
		}

		private void Update() {
			// The button array stays null until Start has run.
			if (m_AgentSelectorButtons != null) {
				foreach (var agentSelectorButton in m_AgentSelectorButtons) {
					UpdateAgentSelectorButton(agentSelectorButton);
				}
			}
		}

		private void UpdateAgentSelectorButton(AgentSelectorButton agentSelectorButton) {
		    var lAgentClass = agentSelectorButton.m_AgentClass;

			var lAgentSelectorEnabled = IsAgentSelectorEnabled(lAgentClass);
			agentSelectorButton.SetEnabled(lAgentSelectorEnabled);

			AgentAI lAgent = AgentAI.GetAgent(lAgentClass);

			// Input.GetKey is true on every frame the key is held, so the selection is reported on
			// each of those frames, not once per press.
			if (lAgentSelectorEnabled 
				&& lAgent != null 
				&& EnableKeyboardSelect
				&& Input.GetKey(lAgent.GetSelectionKey())) {
				OnAgentSelected(lAgentClass);
			}
		}

		/// <summary>
		/// Returns the first child button of that class, or null if none matches or Start has not
		/// run.
		/// </summary>
		public AgentSelectorButton GetAgentButton(AgentAI.AgentClass aClass) {
			if (m_AgentSelectorButtons != null) {
				foreach (var agentSelectorButton in m_AgentSelectorButtons) {
					if (agentSelectorButton.AgentClass == aClass) {
						return agentSelectorButton;
					}
				}
			}
			return null;
		}

		public void OnAgentSelected(AgentAI.AgentClass agent) {
			if (m_AgentSelectorEvents != null) {
				m_AgentSelectorEvents.OnAgentSelected(agent);
			}
		}

		/// <summary>
		/// Without a handler every agent counts as disabled and unselected, and selections are
		/// dropped.
		/// </summary>
		public bool IsAgentSelectorEnabled(AgentAI.AgentClass agent) {
			return m_AgentSelectorEvents != null 
				   && m_AgentSelectorEvents.IsAgentSelectorEnabled(agent);
		}

		public bool IsAgentSelected(AgentAI.AgentClass agent) {
			return m_AgentSelectorEvents != null 
				   && m_AgentSelectorEvents.IsAgentSelected(agent);
		}

	}
}
