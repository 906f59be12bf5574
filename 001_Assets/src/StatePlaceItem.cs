/*
 * Moves an AI entity to a target transform or a fixed position, then crouches and places an item
 * after five seconds, reporting progress through a broadcast value and the entity's UI timer. On
 * push the weapon is put away and a GoToPoint child is added; when that child completes the entity
 * crouches, and Update counts up only while no child remains. Once the time is reached the server
 * instantiates and spawns the item and hands it to the callback. DoPop restores the weapon, the
 * crouch and the timer.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class StatePlaceItem : State
{
	private Transform m_Target;

	private Transform m_Item;

	private Vector3 m_TargetPos = Vector3.zero;

	private GoToPoint m_GotoState;

	/// <summary>
	/// Seconds of crouching needed; progress is m_Timer divided by this value, so 2.5 seconds gives
	/// 0.5.
	/// </summary>
	private float m_TimeToPlaceItem = 5f;

	private float m_Timer;

	private int m_BroadcastIDTimerProgression = -1;

	private AbilityPlaceItem.ItemPlacedDelegate m_CallbackDelegate;

	private UIEntityInterface m_UIEntityInterface;

	/// <summary>
	/// Set only when a weapon was put away on push, so DoPop draws a weapon again only in that
	/// case.
	/// </summary>
	private bool m_GetWeaponOutAtEnd;

	public StatePlaceItem(Transform _owner, Transform _target, Transform _item, AbilityPlaceItem.ItemPlacedDelegate _delegate) : base(_owner, false, 0f)
	{
		m_Layer = StateLayer.MOVEMENT;
		m_Target = _target;
		m_Item = _item;
		m_CallbackDelegate = _delegate;
		m_BroadcastIDTimerProgression = ValueBroadcaster.GetIDIndex(m_AIEntity.m_UID.GetID() + "_Timer_01");
		m_UIEntityInterface = m_Owner.GetComponent<UIEntityInterface>();
	}

	public StatePlaceItem(Transform _owner, Vector3 _pos, Transform _item, AbilityPlaceItem.ItemPlacedDelegate _delegate) : base(_owner, false, 0f)
	{
		m_Layer = StateLayer.MOVEMENT;
		m_TargetPos = _pos;
		m_Item = _item;
		m_CallbackDelegate = _delegate;
		m_BroadcastIDTimerProgression = ValueBroadcaster.GetIDIndex(m_AIEntity.m_UID.GetID() + "_Timer_01");
		m_UIEntityInterface = m_Owner.GetComponent<UIEntityInterface>();
	}

	public override void OnReplaced(State _state)
	{
	}

	public override void OnPush()
	{
		if (m_AIEntity.GetWeapon() != null)
		{
			m_AIEntity.PutWeaponAway(false, false);
			m_GetWeaponOutAtEnd = true;
		}
		PushGoto(null);
	}

	protected override void DoPop()
	{
		if (m_GetWeaponOutAtEnd)
		{
			m_AIEntity.GetWeaponOut(true);
		}
		m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false, false);
		m_UIEntityInterface.ClearTimer();
	}

	private bool PushGoto(State _state = null)
	{
		// A null argument always pushes a new goto; otherwise only a GoToPoint child that ended
		// out of range gets a retry.
		if (_state == null || (_state != null && _state.GetType() == typeof(GoToPoint) && !((GoToPoint)_state).IsInRange()))
		{
			Vector3 vector = m_TargetPos;
			if (m_Target != null)
			{
				InteractionPoint component = m_Target.GetComponent<InteractionPoint>();
				vector = m_Target.transform.position;
				if (component != null)
				{
					// With an InteractionPoint the entity walks to the point closest to it, while
					// the item is still placed at the target's own position, as GetPlacementPos
					// shows.
					vector = component.GetClosestPoint(m_Owner.position, false).position;
				}
			}
			Vector3 vector2 = vector - m_AIEntity.transform.position;
			float magnitude = vector2.magnitude;
			// Beyond 4 units the entity runs, otherwise it walks; for example 6 units away gives
			// RUN and 3 gives WALK.
			if (magnitude > 4f)
			{
				m_GotoState = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, vector, 0f, MoveType.RUN, false, true);
			}
			else
			{
				m_GotoState = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, vector, 0f, MoveType.WALK, false, true);
			}
			AddChild(m_GotoState, true);
			return true;
		}
		return false;
	}

	public override void OnChildComplete(State _state)
	{
		m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, true, false);
	}

	public override bool Update()
	{
		if (HasChildren())
		{
			return true;
		}
		m_Timer += Time.deltaTime;
		float num = m_Timer / m_TimeToPlaceItem;
		if (m_Timer > m_TimeToPlaceItem)
		{
			if (NetworkServer.active)
			{
				// Only the server creates, spawns and reports the item; clients just clear the
				// crouch and the timer.
				Transform transform = (Transform)UnityEngine.Object.Instantiate(m_Item, GetPlacementPos(), Quaternion.identity);
				SrNetworkManager.Spawn(transform.gameObject);
				if (m_CallbackDelegate != null)
				{
					m_CallbackDelegate(transform);
				}
			}
			m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false, false);
			ValueBroadcaster._Broadcast(m_BroadcastIDTimerProgression, num);
			m_UIEntityInterface.ClearTimer();
			return false;
		}
		ValueBroadcaster._Broadcast(m_BroadcastIDTimerProgression, num);
		m_UIEntityInterface.SetTimer(num, TimerIcons.PlaceItem);
		return true;
	}

	public static void DespawnPlacedItem(Transform item)
	{
		Manager.Destroy(item.gameObject);
	}

	private Vector3 GetPlacementPos()
	{
		if (m_Target != null)
		{
			return m_Target.position;
		}
		return m_TargetPos;
	}

	public override bool CanPushState(State _state)
	{
		// Only the goto child that this state created may be pushed on top of it.
		if (_state == m_GotoState)
		{
			return true;
		}
		return false;
	}

	public override float GetSuspicion()
	{
		// Suspicion is 0 while moving to the spot and 51 while crouched placing the item.
		if (HasChildren())
		{
			return 0f;
		}
		return 51f;
	}
}
