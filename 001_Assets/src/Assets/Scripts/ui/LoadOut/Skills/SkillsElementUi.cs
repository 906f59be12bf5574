/*
 * Draws one row of the skills list: the skill's icon, name, current and maximum level, and the
 * skill-point cost of the next level, colored by whether the skill manager says a level can be
 * added now. The list hands it a skill through SetListElementData, and the row then redraws itself
 * every frame, so level and point changes show up without another call; a null skill hides the
 * row.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Scripts.ui.LoadOut.Skills
{
    internal class SkillsElementUi : ListElementUi<SkillManager.SkillData>
    {
        [Tooltip("Displays skill name")] public Text m_SkillName;
        [Tooltip("Displays current skill level")] public Text m_SkillLevel;
        [Tooltip("Displays skill points required for next level")] public Text m_SkillPointsRequired;
        [Tooltip("Color styler to use if enough skill points available")] public ColorStyler m_CanPurchaseColor;
        [Tooltip("Color styler to use if not enough skill points available")] public ColorStyler m_CantPurchaseColor;
        [Tooltip("Displays skill icon.")] public Image m_IconImage;

        /// <summary>
        /// The skill this row shows; GetItemData returns it to the list.
        /// </summary>
        private SkillManager.SkillData m_SkillsData;

        public override void SetListElementData(SkillManager.SkillData skillData)
        {
            // Hides the row at once for a null skill, before its fields are cleared.
            gameObject.SetActive(skillData != null);
            m_SkillsData = skillData;
            PopulateFields();
        }

        private void PopulateFields()
        {
            // An empty row clears its texts and icon and stays hidden.
            if (m_SkillsData == null)
            {
                m_SkillName.text = string.Empty;
                m_SkillLevel.text = string.Empty;
                m_SkillPointsRequired.text = string.Empty;

                gameObject.SetActive(false);

                m_IconImage.sprite = null;
            }
            else
            {
                m_IconImage.sprite = m_SkillsData.m_IconSprite;
                m_SkillName.text = m_SkillsData.GetTitle();
                // The localized level format gets the current level and the maximum level.
                m_SkillLevel.text = string.Format(TextManager.GetLoc("SKILL_LEVEL"), m_SkillsData.CurrentLevel,
                    m_SkillsData.MaxLevel());

                // No next-level data means the skill is at its top level, so the cost text is
                // hidden.
                SkillManager.SkillLevelData nextLevelData = m_SkillsData.GetNextLevelData();

                if (nextLevelData == null)
                {
                    m_SkillPointsRequired.gameObject.SetActive(false);
                }
                else
                {
                    int skillPointsRequired = m_SkillsData.GetSkillPointsRequiredForNextLevel();

                    m_SkillPointsRequired.text = string.Format(TextManager.GetLoc("SKILL_COST"), skillPointsRequired);
                    m_SkillPointsRequired.gameObject.SetActive(true);

                    // Exactly one of the two color stylers is enabled, chosen by the skill
                    // manager's purchase check.
                    if (Manager.GetSkillManager().CanAddLevel(m_SkillsData))
                    {
                        m_CantPurchaseColor.enabled = false;
                        m_CanPurchaseColor.enabled = true;
                    }
                    else
                    {
                        m_CanPurchaseColor.enabled = false;
                        m_CantPurchaseColor.enabled = true;
                    }
                }
            }

            // Without a sprite the icon's whole object is hidden, not just its image.
            m_IconImage.gameObject.SetActive(m_IconImage.sprite != null);
        }

        /// <summary>
        /// Redraws every frame, so the affordability color follows the skill points as they change.
        /// </summary>
        private void Update()
        {
            PopulateFields();
        }

        public override SkillManager.SkillData GetItemData()
        {
            return m_SkillsData;
        }
    }
}
