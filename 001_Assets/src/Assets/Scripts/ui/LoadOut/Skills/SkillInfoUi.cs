/*
 * Shows the title, level, description and icon of one skill at a chosen level, plus an action
 * button whose visibility, button and label callers control. SetSkillDetails stores the skill and
 * level, scrolls the detail view back to the top when either of them changes, and redraws on every
 * call; enabling the object also redraws.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut.Skills
{
    public class SkillInfoUi : MonoBehaviour
    {
        public Text m_SkillTitle;
        public Text m_SkillTitleLevel;
        public Text m_SkillDetail;
        public Image m_IconImage;
        public PrefabButton m_ActionButton;

        /// <summary>
        /// The skill shown and the level it is shown at, which may differ from the skill's current
        /// level.
        /// </summary>
        private SkillManager.SkillData m_SkillData;
        private int m_SkillLevel;

        protected ScrollRect m_ScrollRect;

        public void ShowAssignButton(bool show)
        {
            m_ActionButton.gameObject.SetActive(show);
        }

        public Button AssignButton
        {
            get { return m_ActionButton.Button; }
        }

        public Text AssignButtonText
        {
            get { return m_ActionButton.ButtonText; }
        }

        public Scrollbar VerticalScrollbar
        {
            set { ScrollRect.verticalScrollbar = value; }
        }

        /// <summary>
        /// Found lazily, including inactive children, so it works before the scroll view is first
        /// shown.
        /// </summary>
        private ScrollRect ScrollRect
        {
            get
            {
                if (m_ScrollRect == null)
                    return m_ScrollRect = gameObject.GetComponentInChildren<ScrollRect>(true);

                return m_ScrollRect;
            }
        }

        protected SkillManager.SkillLevelData SkillLevelData
        {
            // Null when no skill is set, or when the skill returns no data for the stored level.
            get { return m_SkillData != null ? m_SkillData.GetSkillLevelData(m_SkillLevel) : null; }
        }

        public void SetSkillDetails(SkillManager.SkillData skillData, int skillLevel)
        {
            // The scroll position is reset only on a change, so refreshing the same skill and
            // level keeps the reader's place.
            if (m_SkillData != skillData || m_SkillLevel != skillLevel)
            {
                m_SkillData = skillData;
                m_SkillLevel = skillLevel;

                OnDataChanged();
            }

            // Content is redrawn even when nothing changed, so changes inside the same skill
            // object still show.
            UpdateContent();
        }

        private void OnDataChanged()
        {
            // A vertical normalized position of 1 is the top of the scroll view.
            if (ScrollRect != null)
                ScrollRect.verticalNormalizedPosition = 1f;
        }

        private string GetCurrentSkillLevelName()
        {
            // The localized format gets the shown level and the maximum level, so level 2 of a
            // 5-level skill fills in 2 and 5; an unknown level gives an empty string.
            return SkillLevelData != null
                ? string.Format(TextManager.GetLoc("SKILL_LEVEL"), m_SkillLevel, m_SkillData.MaxLevel())
                : string.Empty;
        }

        private string GetSkillDetailText()
        {
            // Passes true when the shown level is not the skill's current level, for example when
            // previewing a later level.
            return m_SkillData.GetDescription(m_SkillLevel != m_SkillData.CurrentLevel);
        }

        public void UpdateContent()
        {
            if (m_SkillData == null)
            {
                // With no skill, every text is set to a single space and the icon is cleared.
                m_SkillDetail.text = m_SkillTitleLevel.text = m_SkillTitle.text = " ";
                m_IconImage.sprite = null;
            }
            else
            {
                m_SkillDetail.text = GetSkillDetailText();
                m_SkillTitle.text = m_SkillData.GetTitle();
                m_SkillTitleLevel.text = " " + GetCurrentSkillLevelName();
                m_IconImage.sprite = m_SkillData.m_IconSprite;
            }

            // The icon is hidden whenever there is no sprite, in either branch.
            m_IconImage.enabled = m_IconImage.sprite != null;
        }

        protected LoadoutMenuManager GetLoadoutMenuManager()
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
        }

        private void OnEnable()
        {
            UpdateContent();
        }
    }
}
