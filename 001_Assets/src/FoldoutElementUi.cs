/*
 * Holds the references for one weapon entry in a foldout list: weapon and augmentation images,
 * button, weapon counter and foreground tint. These are exposed through properties for the code
 * that fills the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class FoldoutElementUi : MonoBehaviour
{
    public Image m_WeaponImage;
    public Image m_WeaponAugmentationImage;

    public Button m_Button;
    public WeaponCounterUi m_WeaponCounter;

    public Image m_FgImage;

    private ToolTip m_ToolTip;

    public Color FgColor
    { set { m_FgImage.color = value; } }

    private void Awake()
    {
        // The tooltip is found among the children, inactive ones included, and can be replaced
        // through the ToolTip setter.
        m_ToolTip = gameObject.GetComponentInChildren<ToolTip>(true);
    }

    public WeaponCounterUi WeaponCounter
    {
        get { return m_WeaponCounter; }
    }

    public Button Button
    {
        get { return m_Button; }
    }

    public Image WeaponImage
    {
        get { return m_WeaponImage; }
    }

    public ToolTip ToolTip
    {
        get { return m_ToolTip; }
        set { m_ToolTip = value; }
    }

    public Image WeaponAugmentationImage
    {
        get { return m_WeaponAugmentationImage; }
    }
}
