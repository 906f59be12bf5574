/*
 * Presents two panels as tabs, with only one shown at a time. The title text always shows the
 * active panel's title, and only the button that switches away from the current panel is visible.
 * Awake connects both buttons to the switch methods and then opens panel 1. ShowPage lets outside
 * code choose a page by passing a panel reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.MainMenu
{
    public class TabbedComparePanelUi : MonoBehaviour
    {
        public PrefabButton m_Panel1Button;
        public PrefabButton m_Panel2Button;
        public MenuPanelUi m_Panel1;
        public MenuPanelUi m_Panel2;
        public PrefabButton m_ActionButton;
        public Text m_ActivePageTitle;
        public string m_Panel1Title;
        public string m_Panel2Title;
        public bool m_AutoLocaliseTitles;

        public MenuPanelUi Panel1
        {
            get
            {
                return m_Panel1;
            }
        }

        public MenuPanelUi Panel2
        {
            get
            {
                return m_Panel2;
            }
        }

        public Button ActionButton
        {
            get
            {
                return m_ActionButton.Button;
            }
        }

        protected void Awake()
        {
            if (m_AutoLocaliseTitles)
            {
                // This runs once in Awake, before OnPanel1 first writes a title, so the displayed
                // title is always the GetLoc result whenever the flag is set.
                m_Panel1Title = TextManager.GetLoc(m_Panel1Title);
                m_Panel2Title = TextManager.GetLoc(m_Panel2Title);
            }

            m_Panel1Button.Button.onClick.AddListener(OnPanel1);
            m_Panel2Button.Button.onClick.AddListener(OnPanel2);

            // This gives the tabs a defined starting state; without it, both panels and both
            // buttons would keep whatever activation they had in the scene.
            OnPanel1();
        }

        private void OnPanel1()
        {
            Panel1.gameObject.SetActive(true);
            Panel2.gameObject.SetActive(false);

            // The button for the page already on screen is hidden, so the visible button always
            // leads to the other page.
            m_Panel1Button.Button.gameObject.SetActive(false);
            m_Panel2Button.Button.gameObject.SetActive(true);

            m_ActivePageTitle.text = m_Panel1Title;
        }

        private void OnPanel2()
        {
            Panel1.gameObject.SetActive(false);
            Panel2.gameObject.SetActive(true);

            m_Panel1Button.Button.gameObject.SetActive(true);
            m_Panel2Button.Button.gameObject.SetActive(false);

            m_ActivePageTitle.text = m_Panel2Title;
        }

        public void ShowPage(MenuPanelUi panel)
        {
            // Any argument other than Panel1, including null or an unrelated panel, falls through
            // to showing Panel2.
            if (panel == Panel1)
            {
                OnPanel1();
            }
            else
            {
                OnPanel2();
            }
        }
    }
}
