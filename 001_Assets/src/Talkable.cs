/*
 * Lets the player's selected entities talk to or bribe this AI entity. IsAvailableToTalk decides
 * eligibility from both sides' state and this entity's group. The tooltip and summary read the
 * bribe price from every IGetBribeAmount provider on the object. Bribe spends money and marks the
 * entity bribed. The bribed flag is network-synced and cleared by the despawn, teleport and kill
 * callbacks that are registered on respawn.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.ui;
using System.Collections.Generic;

public class Talkable : NetworkBehaviour, IRespawnable, IToolTipQuery, UIEntityInfo.IInfoProvider
{
	/// <summary>
	/// Each provider on the game object adds its amount to the total bribe price.
	/// </summary>
	public interface IGetBribeAmount
	{
		float GetBribeAmount();
	}

	public Transform m_TalkPoint;

	public bool m_RandomTalkingAllowed = true;

	public UID m_UID;

	private AIEntity m_AIEntity;

	/// <summary>
	/// As a Unity networking SyncVar, this value is sent from the server to clients.
	/// </summary>
	[SyncVar]
	private bool m_Bribed;

	private void Awake()
	{
		m_UID = GetComponent<UID>();
		m_AIEntity = GetComponent<AIEntity>();
	}

	public Vector3 GetTalkPos()
	{
		if (m_TalkPoint != null)
		{
			return m_TalkPoint.position;
		}
		// Without a talk point, the spot one unit in front of the entity is used.
		return base.transform.position + base.transform.forward;
	}

	public Vector3 GetTalkDir()
	{
		if (m_TalkPoint != null)
		{
			return m_TalkPoint.forward;
		}
		// Without a talk point, the talker faces back toward this entity.
		return -base.transform.forward;
	}

	private void EventCallback(AIEntity _target, AIEventNotification _event)
	{
		switch (_event)
		{
		case AIEventNotification.Despawn:
			m_Bribed = false;
			Despawned();
			break;
		case AIEventNotification.Teleported:
		case AIEventNotification.Killed:
			m_Bribed = false;
			break;
		}
	}

	public bool IsAvailableToTalk(AIEntity aie)
	{
		// Refused when already bribed, when the speaker has a weapon out, or when either side is
		// unconscious or dead.
		if (!m_Bribed && !aie.HasWeaponOut() && aie.m_Concious && !aie.m_Dead && m_UID.m_Concious && !m_UID.m_Dead)
		{
			// An entity already in a talk state cannot start another conversation.
			StateTalk stateTalk = m_AIEntity.m_Stack.Find(typeof(StateTalk), false) as StateTalk;
			if (stateTalk != null)
			{
				return false;
			}
			// Civilians are available only through a VIP component that allows talking.
			if (m_UID.m_Group == GroupID.Civs)
			{
				VIP component = m_AIEntity.GetComponent<VIP>();
				if (component != null && component.CanBeTalkedTo())
				{
					return true;
				}
			}
			else if (m_UID.IsEnemy(aie.m_Group) && !TileMap.Get().IsTileSecure(base.transform.position))
			{
				// Enemies can be approached only on tiles that are not secure, and only if they
				// have a bribe price above zero; any other case returns false.
				return m_AIEntity.GetBribeAmount() > 0f;
			}
		}
		return false;
	}

	private void OnDrawGizmosSelected()
	{
		if (m_TalkPoint != null)
		{
			Gizmos.color = Color.grey;
			Gizmos.DrawLine(m_TalkPoint.position, base.transform.position);
			Gizmos.color = Color.white;
			Gizmos.DrawLine(m_TalkPoint.position, m_TalkPoint.position + Vector3.up);
			Gizmos.DrawLine(m_TalkPoint.position, m_TalkPoint.position + m_TalkPoint.forward);
		}
	}

	public void Bribe(float amount, AIEntity briber)
	{
		if (!m_Bribed)
		{
			MoneyManager moneyManager = Manager.GetMoneyManager();
			// Funds are offset by the negative amount, and the entity is marked bribed only if
			// that succeeds.
			if (moneyManager.OffsetFunds(0f - amount))
			{
				m_Bribed = true;
				m_AIEntity.Bribed();
			}
			else
			{
				Manager.GetUIManager().NotifyFailedTransaction(briber.transform);
			}
		}
	}

	public void StartTalking(Talkable _talkable)
	{
		// Skips the push if a talk state already exists, so conversations do not stack.
		if (m_AIEntity.m_Stack.Find(typeof(StateTalk), false) == null)
		{
			m_AIEntity.m_Stack.Push(new StateTalk(base.transform, _talkable, false), null);
		}
	}

	public void Respawned(bool _fromNetwork)
	{
		m_Bribed = false;
		if (m_AIEntity == null)
		{
			Debug.LogError(base.name + " null aientity in talkable", base.gameObject);
		}
		else if (!_fromNetwork)
		{
			m_AIEntity.RegisterEventCallback(AIEventNotification.Despawn, EventCallback);
			m_AIEntity.RegisterEventCallback(AIEventNotification.Teleported, EventCallback);
			m_AIEntity.RegisterEventCallback(AIEventNotification.Killed, EventCallback);
		}
	}

	public void Despawned()
	{
		m_Bribed = false;
		if (m_AIEntity == null)
		{
			Debug.LogError(base.name + " null aientity in talkable", base.gameObject);
		}
		else
		{
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.Despawn, EventCallback);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.Teleported, EventCallback);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, EventCallback);
		}
	}

	internal float GetBribeAmount()
	{
		// Sums every provider on this game object; with no providers the price is 0.
		IGetBribeAmount[] providers = base.gameObject.GetInterfaces<IGetBribeAmount>();
		float num = 0f;
		IGetBribeAmount[] array = providers;
		foreach (IGetBribeAmount getBribeAmount in array)
		{
			num += getBribeAmount.GetBribeAmount();
		}
		return num;
	}

	public string GetDescription()
	{
		return string.Empty;
	}

	public string GetSummary()
	{
		float bribeAmount = GetBribeAmount();
		if (bribeAmount > 0f)
		{
			return string.Format(TextManager.GetLoc("BRIBE_AMOUNT"), bribeAmount);
		}
		return string.Empty;
	}

	public int GetOrderOffset()
	{
		return 0;
	}

	public string GetToolTipText(GameObject go)
	{
		bool flag = false;
		List<AIEntity> playerSelectedEntities = Manager.GetInputControl().GetPlayerSelectedEntities();
		// The loop stops at the first selected entity that can talk to this one.
		for (int i = 0; i < playerSelectedEntities.Count && !flag; i++)
		{
			if (IsAvailableToTalk(playerSelectedEntities[i]))
			{
				flag = true;
			}
		}
		if (flag)
		{
			float bribeAmount = GetBribeAmount();
			// A positive price shows the bribe prompt; otherwise the plain talk prompt is shown.
			if (bribeAmount > 0f)
			{
				return string.Format(TextManager.GetLoc("INTERACT_BRIBE_TARGET"), GetBribeAmount());
			}
			return TextManager.GetLoc("INTERACT_TALK");
		}
		return string.Empty;
	}
}
