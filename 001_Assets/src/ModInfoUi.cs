/*
 * Shows "(MODDED)" and a tooltip listing loaded plugins when the game is modded; both are rebuilt
 * on each enable.
 */
using Assets.Scripts.ui;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (Text))]
public class ModInfoUi : MonoBehaviour, IToolTipQuery
{
    protected string m_PluginListToolTip;
    protected Text m_Text;
    private void Awake()
    {
        m_Text = GetComponent<Text>();
    }
    public void OnEnable()
    {
        // Running on every enable refreshes the label and plugin list whenever the object is
        // reactivated.
        if (Manager.Modded)
        {
            m_Text.text = "(MODDED)";
            GetLoadedPluginList();
        }
        else
        {
            m_Text.text = string.Empty;
            m_PluginListToolTip = string.Empty;
        }
    }

    private void GetLoadedPluginList()
    {
        m_PluginListToolTip = string.Empty;
        foreach(var plugin in Manager.GetPluginManager().LoadedPlugins)
        {
            // Each plugin adds one line of name and full path, e.g. "Foo-plugins/Foo.dll\n".
            m_PluginListToolTip += string.Format("{0}-{2}\n",
                plugin.Plugin.GetName(), plugin.Plugin.GetType(), plugin.FullPath);
        }
    }

    public string GetToolTipText(GameObject go)
    {
        return m_PluginListToolTip;
    }
}
