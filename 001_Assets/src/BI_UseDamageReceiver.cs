/*
 * Keeps a DamageReciever disabled except during an interaction, when it is active and owned by the
 * interacting entity's Health. End, cancel and a SaveGame reset all return it to the disabled
 * state with no owner.
 */
using UnityEngine;

public class BI_UseDamageReceiver : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	public DamageReciever m_DamageReceiver;

	private void Awake()
	{
		m_DamageReceiver.gameObject.SetActive(false);
		SaveGame.OnReset += OnReset;
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= OnReset;
	}

	private void OnReset(int pass, bool last)
	{
		RevertReceiver();
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		// The owner is set before activation, so the receiver is never active without one.
		m_DamageReceiver.m_Owner = aie.GetComponent<Health>();
		m_DamageReceiver.gameObject.SetActive(true);
	}

	public void InteractionLogic(AIEntity aie)
	{
	}

	public void InteractionEnd(AIEntity aie)
	{
		RevertReceiver();
	}

	public void InteractionCancel(AIEntity aie)
	{
		RevertReceiver();
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	private void RevertReceiver()
	{
		m_DamageReceiver.m_Owner = null;
		m_DamageReceiver.gameObject.SetActive(false);
	}
}
