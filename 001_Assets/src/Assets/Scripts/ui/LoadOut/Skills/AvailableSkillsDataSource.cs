/*
 * Supplies the loadout skills list with the skill definitions the loadout menu allows the player
 * to see. The list is filled only by RefreshData, which takes the skill manager's definitions,
 * keeps those that pass the loadout manager's availability check and keeps their order; Count, the
 * indexer and Contains all read that cached list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut.Skills
{
    public class AvailableSkillsDataSource : MonoBehaviour, IListDataSource<SkillManager.SkillData>
    {
        /// <summary>
        /// The list is created here so that Count and Contains work, returning zero and false,
        /// before the first RefreshData.
        /// </summary>
        public AvailableSkillsDataSource()
        {
            AvailableSkills = new List<SkillManager.SkillData>();
        }

        protected internal List<SkillManager.SkillData> AvailableSkills { get; private set; }

        /// <summary>
        /// Clears first, so a missing skill manager leaves the list empty rather than stale.
        /// </summary>
        private void UpdateAvailableSkillsList()
        {
            AvailableSkills.Clear();

            if (Manager.GetSkillManager() == null)
                return;

            foreach (var skillData in Manager.GetSkillManager().m_SkillDefinitions.Where(DisplayInList))
            {
                AvailableSkills.Add(skillData);
            }
        }

        /// <summary>
        /// Whether a skill is listed is decided entirely by the loadout menu manager.
        /// </summary>
        private bool DisplayInList(SkillManager.SkillData skillData)
        {
            return GetLoadoutMenuManager().SkillAvailableToPlayer(skillData);
        }


        public int Count
        {
            get { return AvailableSkills.Count; }
        }

        public SkillManager.SkillData this[int _index]
        {
            get { return AvailableSkills[_index]; }
        }

        /// <summary>
        /// Callers must call this before reading Count or the indexer; until then the old contents
        /// stay in place.
        /// </summary>
        public void RefreshData()
        {
            UpdateAvailableSkillsList();
        }

        public bool Contains(SkillManager.SkillData _t)
        {
            return AvailableSkills.Contains(_t);
        }

        protected LoadoutMenuManager GetLoadoutMenuManager()
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
        }
    }
}
