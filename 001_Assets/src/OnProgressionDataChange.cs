/*
 * Turns off a poison network or a turret on the same object once progression data element
 * m_ProgressionDataID has been awarded. The state is applied in Start, and again when the manager
 * reports a change to that ID or to the ShutDownPoisonGas bonus. The industrial manufacturing
 * compound bonus also stops the poison, but the turret only follows the data element.
 */
using UnityEngine;

public class OnProgressionDataChange : MonoBehaviour
{
	[HideInInspector]
	public int m_ProgressionDataID = -1;

	[HideInInspector]
	public ProgressionManager m_pManager;

	private void Start()
	{
		DoStuff();
		ProgressionManager.Get().OnProgressDataChanged += OnProgressDataChanged;
		ProgressionManager.Get().OnBonusChange += OnBonusChange;
	}

	private void OnDestroy()
	{
		ProgressionManager manager = ProgressionManager.Get();
		// The manager may already be null while this object is destroyed, so it is checked before
		// the handlers are removed.
		if (manager != null)
		{
			manager.OnProgressDataChanged -= OnProgressDataChanged;
			manager.OnBonusChange -= OnBonusChange;
		}
	}

	private void OnBonusChange(ProgressionManager.BonusType b)
	{
		if (b == ProgressionManager.BonusType.ShutDownPoisonGas)
		{
			DoStuff();
		}
	}

	private void OnProgressDataChanged(int id)
	{
		if (id == m_ProgressionDataID)
		{
			DoStuff();
		}
	}

	private void DoStuff()
	{
		PoisonNetwork component = GetComponent<PoisonNetwork>();
		if (component != null)
		{
			component.m_GeneratesPoison = !HasPoisonBonus();
			component.UpdateState(false);
		}
		TurretAI component2 = GetComponent<TurretAI>();
		if (component2 != null)
		{
			component2.SetEnabled(!HasTurretBonus());
		}
	}

	private bool HasPoisonBonus()
	{
		bool result = ProgressionManager.Get().HasProgressionDataElementBeenAwarded(m_ProgressionDataID);
		result |= ProgressionManager.Get().HasCompoundBonus(ProgressionManager.BonusType.ShutDownPoisonGas, District.Industrial, Compound.CompoundType.INDManufacturing);
		return result;
	}

	private bool HasTurretBonus()
	{
		return ProgressionManager.Get().HasProgressionDataElementBeenAwarded(m_ProgressionDataID);
	}
}
