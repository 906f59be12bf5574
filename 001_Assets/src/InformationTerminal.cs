/*
 * Interactive data terminal. Finishing an interaction releases the story info for the current
 * progression district and raises OnTerminalUsed. The component also supplies its map tooltip and
 * its info panel description.
 */
using UnityEngine;

public class InformationTerminal : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, InfoManager.IGetMapToolTipText, UIEntityInfo.IInfoProvider
{
    public Light[]                  m_Lights;
    public NeonLight[]              m_NeonLights;
    public MeshRenderer             m_Mesh;
    bool    m_HasBeenAccessed   = false;

    public delegate void OnTerminalUsedDelegate(InformationTerminal iTerminal);
    public event OnTerminalUsedDelegate OnTerminalUsed;


    public bool IsInteractable(AIEntity aie)
    {
        return true;
    }

    public void InteractionStart(AIEntity aie)
    {

    }

    public void InteractionLogic(AIEntity aie)
    {

    }

    /// <summary>
    /// Runs on every completed use, not just the first. The story info release and the event happen
    /// each time, while m_HasBeenAccessed only records that some use took place.
    /// </summary>
    public void InteractionEnd(AIEntity aie)
    {
        if (! m_HasBeenAccessed)
        {
            m_HasBeenAccessed = true;
        }
        ProgressionManager  PM  = Manager.GetProgressionManager();
        Manager.GetInfoManager().ReleaseStoryInfo(PM.CurrentDistrict);
        if (OnTerminalUsed != null) OnTerminalUsed(this);
    }

    public void InteractionCancel(AIEntity aie)
    {
    }

    public bool ShouldFinishInteraction(AIEntity aie)
    {
        return false;
    }

    public void ApplyNonInteractive()
    {

    }
    
    public string GetDescription()
    {
        return TextManager.GenericFiltering(TextManager.GetLoc("INFO_DESC_DATA_TERMINAL"));
    }

    public string GetSummary()
    {
        return "";
    }
    public int GetOrderOffset()
    {
        return 0;
    }

    public string GetMapToolTipText()
    {
        return TextManager.GetLoc("TOOLTIP_DATA_TERMINAL");
    }

    /// <summary>
    /// The legend and the tooltip show the same localised text.
    /// </summary>
    public string GetMapLegendText()
    {
        return GetMapToolTipText();
    }
}
