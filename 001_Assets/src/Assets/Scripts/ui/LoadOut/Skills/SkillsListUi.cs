/*
 * A skills scroll list that adds nothing to the generic item list.
 */
namespace Assets.Scripts.ui.LoadOut.Skills
{
    public class SkillsListUi : ItemScrollListUi<SkillManager.SkillData>
    {
    }
}
