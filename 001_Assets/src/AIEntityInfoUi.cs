/*
 * Shows a selected AI entity's modifier list and a button for buying extra info about it, and
 * keeps both in step with the entity, its info visibility and the player's money. Setting AIEntity
 * to a different entity rebuilds both parts at once. While enabled, a coroutine polls every 0.25
 * s: it rebuilds the modifier text only when its visibility flips, but refreshes the button,
 * including its affordability colour, on every tick. Pressing the button sends the entity's
 * network id to the local player's purchase command.
 */
using System.Collections;
using UnityEngine;

public class AIEntityInfoUi : MonoBehaviour
{
    public PrefabButton m_ScanButton;
    public AutoTyper m_ModifiersDetail;
	
	protected AIEntity m_AiEntity;
    public AIEntity AIEntity
	{
		get { return m_AiEntity; }
		set
		{

			// Assigning the same entity again skips both refreshes.
			if (m_AiEntity != value)
			{
				m_AiEntity = value;
			    UpdateModifiersDetail();
			    UpdatePurchaseInfoButton();
			}
		}
	}

    float GetPurchaseInfoCost()
    {
        if (!CanPurchaseInfo())
            return 0;

        return AIEntity.GetCloneable().PurchaseInfoCost;
    }

    bool CanPurchaseInfo()
    {
        // Unity's bool conversion of the entity is false for null or a destroyed object, so a
        // stale reference hides the button.
        return AIEntity && AIEntity.CanPurchaseInfo();
    }

    void Awake()
    {
        m_ScanButton.Button.onClick.AddListener(OnPurchaseInfo);
    }

    void UpdatePurchaseInfoButton()
    {
        if (CanPurchaseInfo())
        {
            m_ScanButton.gameObject.SetActive(true);
            var currentCost = GetPurchaseInfoCost();

            m_ScanButton.ButtonText.text = string.Format(TextManager.GetLoc("PURCHASE_EXTRA_INFO"), currentCost);
            bool canAfford = Manager.GetMoneyManager().CanAfford(currentCost);

            // Recomputed on every poll, so the colour follows the player's money without a
            // reassignment of the entity.
            m_ScanButton.ButtonText.color = canAfford ? SrColors.CanAfford : SrColors.CantAfford;

        }
        else
        {
            m_ScanButton.gameObject.SetActive(false);
        }
    }

    public void OnPurchaseInfo ()
    {
        if (AIEntity == null)
            return;

        Manager.LocalPlayer.CallCmdPurchaseInfo(AIEntity.GetNID());
    }

    void UpdateModifiersDetail()
    {
        if (ModifierDetailsVisible())
        {
            m_ModifiersDetail.gameObject.SetActive(true);
            m_ModifiersDetail.Text = TextManager.GetLoc("CLONE_CANDIDATE_ATTRIBUTES") + "\n" + CloneManager.FormatModiferList(AIEntity.GetCloneable().GetModifierDatas(), true);
        }
        else
        {
            m_ModifiersDetail.gameObject.SetActive(false);
        }
    }

    bool ModifierDetailsVisible()
    {
        return AIEntity && AIEntity.GetCloneable() && AIEntity.InfoVisible();
    }

    void UpdateModifersVisibilty()
    {
        // Comparing against the panel's current active state avoids formatting the modifier list
        // again on every 0.25 s tick.
        if (ModifierDetailsVisible() != m_ModifiersDetail.gameObject.activeSelf)
        {
            UpdateModifiersDetail();
        }
    }

    void OnEnable()
    {
        UpdatePurchaseInfoButton();
        UpdateModifiersDetail();
        StartCoroutine(UpdateUiRoutine());
    }

    IEnumerator UpdateUiRoutine()
    {
        WaitForSeconds updatePeriod = new WaitForSeconds(0.25f);

        while (true)
        {
            UpdateModifersVisibilty();
            UpdatePurchaseInfoButton();

            yield return updatePeriod;
        }
    }
}
