/*
 * Shows one list row per research item: its name, a progress bar, researchers assigned against
 * those required, and an icon. SetListElementData stores the item and hides the row for null.
 * Update then rebuilds the whole row every frame, so the displayed values follow research progress
 * without any event wiring.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.Research
{
    class ItemResearchElementUi : ListElementUi<ItemManager.ItemData>
    {
        public Text m_NameField;
        public Slider m_ProgressSlider;
        public Text m_Researchers;
        public Image m_IconImage;
        public Image m_ResearchFillImage;

        ItemManager.ItemData m_ItemData;

        public override void SetListElementData( ItemManager.ItemData itemData )
        {
            // Activation is set before the item is stored, so a null entry hides the row at once.
            gameObject.SetActive( itemData != null );

            this.m_ItemData = itemData;

            UpdateContent();
        }

        void UpdateContent()
        {
            if( m_ItemData == null )
            {
                m_NameField.text = string.Empty;
                m_Researchers.text = string.Empty;
                m_IconImage.sprite = null;
                gameObject.SetActive( false );
            }
            else
            {
                m_NameField.text = m_ItemData.m_LocName;
                UpdateProgress();
                bool researching = Manager.GetItemManager().IsResearchingItem( m_ItemData.m_ID );
                // Completed items hide the researcher counter and add a localized done marker on a
                // new line under the name.
                if( m_ItemData.ResearchComplete )
                {
                    m_Researchers.gameObject.SetActive( false );
                    m_NameField.text += string.Format( "\n({0})", TextManager.GetLoc( "RESEARCH_DONE" ) );
                }
                else
                {
                    m_Researchers.gameObject.SetActive( true );
                    // Shows assigned over required researchers, for example 2/5 when two of five
                    // needed researchers are assigned.
                    m_Researchers.text = string.Format( "{0}/{1}", Manager.GetItemManager().GetTotalResearchers( m_ItemData.m_ID ), m_ItemData.GetResearchersRequired() );
                }
                m_IconImage.sprite = m_ItemData.m_UIIcon;
            }

            m_IconImage.gameObject.SetActive( m_IconImage.sprite != null );

            UpdateProgress();
        }

        void UpdateProgress()
        {
            if( m_ItemData != null )
            {
                // This slider works in raw research time against the total research time, not in
                // the 0 to 1 fraction the detail panel uses.
                m_ProgressSlider.value = m_ItemData.ResearchProgress;
                m_ProgressSlider.maxValue = m_ItemData.GetTotalResearchTime();
                m_ResearchFillImage.color = ItemResearchUi.GetProgressColor( m_ItemData );
            }
            else
            {
                m_ProgressSlider.value = 0f;
            }
        }

        void Update()
        {
            // Runs a full refresh every frame, which also hides the row again if the item has
            // become null.
            UpdateContent();
        }

        public override ItemManager.ItemData GetItemData()
        {
            return m_ItemData;
        }
    }
}
