/*
 * Lets one button choose an agent class through an IAgentSelectorEvents handler. The handler is
 * found in Awake on a configured object, or set later through the property. Clicks forward the
 * class to the handler while the button is enabled. Each frame the highlight mirrors whether the
 * handler reports that class as selected. Moving the pointer away hides the tool tip. SetEnabled
 * passes its flag on to any AgentPortraitUi on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Assets.Scripts.ui;
using Assets.Scripts.ui.MainMenu;

namespace Assets.Scripts.ui
{
    public class AgentSelectorButton : MonoBehaviour, IEventSystemHandler, IPointerExitHandler
    {
        public AgentAI.AgentClass m_AgentClass;
        public Button m_Button;
        public GameObject m_AgentSelectorEventsObject;
        public GameObject m_Highlight;

        protected IAgentSelectorEvents m_AgentSelectorEvents;
        private bool m_IsEnabled = true;
        public AgentAI.AgentClass AgentClass
        {
            get { return m_AgentClass; }
            set { m_AgentClass = value; }
        }

        public void Awake()
        {
            if (m_AgentSelectorEventsObject != null)
            {
                // Finds the handler among the referenced object's components; the
                // AgentSelectorEvents setter can replace it later.
                m_AgentSelectorEvents = Utils.FindComponentAs<IAgentSelectorEvents>(m_AgentSelectorEventsObject);
            }

            // Registered once in Awake, so m_Button must already be assigned at that point.
            m_Button.onClick.AddListener(OnClick);
        }

        public IAgentSelectorEvents AgentSelectorEvents
        {
            set { m_AgentSelectorEvents = value; }
            get { return m_AgentSelectorEvents; }
        }

        void Update()
        {
            if (m_Highlight != null)
            {
                // Assumes a handler exists whenever a highlight is configured.
                m_Highlight.SetActive(m_AgentSelectorEvents.IsAgentSelected(m_AgentClass));
            }
        }


        public void OnClick()
        {
            // A disabled button still receives clicks but drops them here.
            if (m_IsEnabled)
            {
                m_AgentSelectorEvents.OnAgentSelected(m_AgentClass);
            }
        }


        public void OnPointerExit(PointerEventData eventData)
        {
            Manager.GetUIManager().GetToolTipUi(false).Hide();
        }

        protected Image GetPortraitImage()
        {
            return GetComponent<Image>();
        }

        public void SetEnabled(bool _enabled)
        {
            m_IsEnabled = _enabled;

            // Keeps the portrait's enabled flag in step with the button's.
            if (GetComponent<AgentPortraitUi>() != null)
            {
                GetComponent<AgentPortraitUi>().SetEnabled(_enabled);
              
            }
        }
    }
}
