/*
 * Keeps the hijacked-entity HUD pointed at one controllable hijacked AI each time the container
 * updates, and hides the HUD when no entity qualifies.
 */
using System.Linq;

public class HijackedHudUiContainer : UiPrefabContainer
{
    protected HijackedHudUi m_HijackedHudUi;

    protected override void UpdatePrefabContainer()
    {
        UpdateTargetAi();
    }

    protected override void Construct()
    {
        base.Construct();
        m_HijackedHudUi = m_UiPrefab.GetComponent<HijackedHudUi>();
    }

    /// <summary>
    /// The current entity is kept while it is locally controlled and selected. If it is controlled
    /// but unselected, a selected controllable hijacked entity takes over, but only if one exists.
    /// If it is missing or not locally controlled, the best hijacked candidate replaces it, and
    /// that candidate may be null.
    /// </summary>
    private void UpdateTargetAi()
    {
        var controlledEntity = m_HijackedHudUi.Entity;
        if (controlledEntity == null || !controlledEntity.IsLocallyControlled())
        {
            controlledEntity = GetFirstValidHijackedEntity();
        }
        else if (!controlledEntity.IsSelected())
        {
            var selectedEntity = GetFirstValidHijackedEntity();
            if (selectedEntity && selectedEntity.IsSelected())
            {
                controlledEntity = selectedEntity;
            }
        }

        m_HijackedHudUi.Entity = controlledEntity;
        m_HijackedHudUi.gameObject.SetActive(controlledEntity != null);
    }

    private AIEntity GetFirstValidHijackedEntity()
    {
        var hijackedEntities = Manager.GetAIWorld().GetHijackedEntities();
        var selectedHijackedEntity = hijackedEntities.FirstOrDefault(ai => ai.m_IsControllable && ai.IsSelected());
        return selectedHijackedEntity ? selectedHijackedEntity : hijackedEntities.FirstOrDefault(ai => ai.m_IsControllable);
    }
}
