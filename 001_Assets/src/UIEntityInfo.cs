/*
 * Builds the description and summary text for an entity from localized title, description and
 * summary keys. Text from every IInfoProvider on the same GameObject is added, ordered by
 * GetOrderOffset. An AIEntity that has not been scanned limits what is shown: the description
 * keeps only the title, and a human shows a scan prompt as its summary.
 */
using UnityEngine;
using System.Linq;

public class UIEntityInfo : MonoBehaviour
{
    public interface IInfoProvider
    {
        string GetDescription();
        string GetSummary();
        int GetOrderOffset();
    }

    private bool HasBeenScanned()
    {
        // A GameObject without an AIEntity counts as scanned.
        bool result = true;
        AIEntity aiEntity = GetComponent<AIEntity>();
        if(aiEntity != null)
        {
            result = aiEntity.HasBeenScanned;
        }
        return result;
    }

    private IInfoProvider[] GetInfoProviders()
    {
        IInfoProvider[] infoProviders = gameObject.GetInterfaces<IInfoProvider>();
        if(infoProviders != null)
        {
            // OrderBy sorts lower offsets first and is stable, so providers with equal offsets
            // keep the order in which they were found.
            infoProviders = infoProviders.OrderBy(p => p.GetOrderOffset()).ToArray();
        }
        return infoProviders;
    }

    public string GetDescription()
    {
        bool hasBeenScanned = HasBeenScanned();

        string additive = string.Empty;

        // Always show title
        if(m_Title.Length > 0)
        {
            additive = GetTitle() + "\n\n";
        }
        
        // Unscanned entities get the title only, and it skips GenericFiltering.
        if(!hasBeenScanned)
        {
            return additive;
        }

        if(m_Description.Length > 0)
        {
            additive += TextManager.GetLoc(m_Description, true, false);
        }

        var providers = GetInfoProviders();
        for(int i = 0; i < providers.Length; i++)
        {
            // Provider descriptions are added with no separator between them.
            additive += providers[i].GetDescription();
        }

        return TextManager.GenericFiltering(additive);
    }

    public string GetTitle()
    {
        if(m_Title.Length > 0)
        {
            return TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + TextManager.GetLoc(m_Title, true, false) + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight);
        }
        return string.Empty;
    }

    
	public string m_Title = string.Empty;
    public string m_Description = string.Empty;
    public string m_Summary = string.Empty;
    public Sprite m_Image = null;

    internal string GetSummary()
    {
        AIEntity aiEntity = GetComponent<AIEntity>();
        // Only unscanned humans get the placeholder. An unscanned non-human still gets its full
        // summary.
        if(aiEntity != null && aiEntity.IsHuman() && !aiEntity.HasBeenScanned)
        {
            return TextManager.GetLoc("SCAN_FOR_MORE_INFO", true, false);
        }

        string additive = string.Empty;

        if(m_Summary.Length > 0)
        {
            additive = TextManager.GetLoc(m_Summary, true, false);
        }

        var providers = GetInfoProviders();
        for(int i = 0; i < providers.Length; i++)
        {
            // Each provider summary ends with a newline, but the base summary before them does
            // not.
            additive += providers[i].GetSummary() + "\n";
        }

        return TextManager.GenericFiltering(additive);
    }
}
