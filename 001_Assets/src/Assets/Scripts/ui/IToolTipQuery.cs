using UnityEngine;

namespace Assets.Scripts.ui
{
    /// <summary>
    /// Supplies tool tip text for the object a ToolTip is attached to; an empty result adds nothing.
    /// </summary>
    public interface IToolTipQuery
    {
        string GetToolTipText(GameObject go);
    }
}
