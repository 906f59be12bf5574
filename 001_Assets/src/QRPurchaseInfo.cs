/// <summary>
/// Quest reaction that fires when the player buys it (an information purchase in mission
/// control); a reaction can be bought once.
/// </summary>
public class QRPurchaseInfo : QuestReaction, IQ_Purchasable
{
	public int m_Cost;
	public string m_TitleToken = "PURCHASE_INFO";

	private bool m_HasBeenPurchased;

	public class SaveQRPurchaseInfo : SaveQuestReaction
	{
		public bool m_HasBeenPurchased;

		public SaveQRPurchaseInfo()
		{
		}

		public SaveQRPurchaseInfo(int id, QRPurchaseInfo r)
			: base(id, r.GetSavedActions())
		{
			m_HasBeenPurchased = r.m_HasBeenPurchased;
		}
	}

	public int GetCost()
	{
		return m_Cost;
	}

	public string GetPurchaseTitle()
	{
		return TextManager.GenericFiltering(TextManager.GetLoc(m_TitleToken));
	}

	public bool CanBePurchased()
	{
		return !m_HasBeenPurchased;
	}

	public bool PurchaseInfo()
	{
		if (!CanBePurchased() || !Manager.GetMoneyManager().OffsetFunds(-m_Cost, true, true))
		{
			return false;
		}
		m_HasBeenPurchased = true;
		PerformActions();
		return true;
	}

	public override SaveQuestReaction ToSave(int id)
	{
		return new SaveQRPurchaseInfo(id, this);
	}

	public override void FromSave(SaveQuestReaction a)
	{
		base.FromSave(a);
		SaveQRPurchaseInfo save = a as SaveQRPurchaseInfo;
		if (save != null)
		{
			m_HasBeenPurchased = save.m_HasBeenPurchased;
		}
	}
}
