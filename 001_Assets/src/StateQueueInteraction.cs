/*
 * Drives an AI entity through a path-based queue. A GoToPoint child first walks it to the queue's
 * start, or to the back of the line. Update then advances it along m_Target.m_QueuePos until it is
 * at the front. There it waits for the BasicInteractable to be free and is replaced by a
 * StateBasicInteraction. Progress is the fractional value m_Along, capped by m_AlongMax, which
 * depends on how many people are ahead; HandleMessage updates that cap when the line shifts. The
 * slot from AllocateQueue is this entity's node in the queue's linked list and is released on pop
 * or at handoff.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class StateQueueInteraction : State
{
	/// <summary>
	/// Current phase; OnChildComplete, Update, TryStepCloser, StartPauseMode and SetFinishedQueing
	/// move it forward.
	/// </summary>
	private StateQueueInteraction.InteractionState m_State;

	/// <summary>
	/// Snapshot of the entity's m_IsIgnoringInput, taken in the constructor.
	/// </summary>
	public bool m_WasPreviouslyIgnoringInput;

	private BasicInteractable.InteractionData m_iData;

	/// <summary>
	/// Spacing copied from the queue; used both to stop behind the person in front and to work out
	/// m_AlongMax.
	/// </summary>
	private float m_DistBetweenPeople;

	private float m_RandomOffsetDistance;

	private BasicQueue m_Target;

	private INavAgent m_INavAgent;

	private Transform m_StartPosTransform;

	/// <summary>
	/// This entity's node in m_Target.m_Queue; Previous is the person ahead, and null Previous
	/// means this entity is at the front. The node itself is null until the start is reached and
	/// again after handoff.
	/// </summary>
	private LinkedListNode<AIEntity> m_QueueNode;

	/// <summary>
	/// Position parameter along m_QueuePos as read by Utils.GetPosAlongVector3, where
	/// m_QueuePos.Length - 1 is the last point.
	/// </summary>
	private float m_Along;

	/// <summary>
	/// Furthest m_Along this entity may reach: the path end when nobody is ahead, otherwise held
	/// back by the people in front.
	/// </summary>
	private float m_AlongMax;

	/// <summary>
	/// World point being approached: first the start or back-of-line point for the GoToPoint child,
	/// later the point at m_Along.
	/// </summary>
	private Vector3 m_WantPos;

	private Vector3 m_Offset;

	private MoveType m_MoveType = MoveType.RUN;

	public StateQueueInteraction(Transform _owner, BasicQueue _target, bool teleportToStart = false, MoveType moveType = MoveType.RUN) : base(_owner, true, 0f)
	{
		base.SetTaskImportance(ActionPriority.Interacting);
		// On the server, clients are told about this state by RPC using its network id, and the
		// state is marked networked.
		if (NetworkServer.active)
		{
			this.m_AIEntity.CallRpcIDStateNetworkDummy(this.m_NID);
			this.m_Networked = true;
		}
		this.m_INavAgent = this.m_AIEntity.m_Locomotion;
		this.m_Target = _target;
		this.m_MoveType = moveType;
		this.m_WasPreviouslyIgnoringInput = this.m_AIEntity.m_IsIgnoringInput;
		this.m_State = StateQueueInteraction.InteractionState.movingToStart;
		// PushGoTo only acts in movingToStart, which is set on the line above, so the walk to the
		// start begins at once.
		this.PushGoTo();
		this.m_DistBetweenPeople = this.m_Target.m_DistBetweenPeople;
		this.m_RandomOffsetDistance = this.m_Target.m_RandomOffsetDistance;
		// Random point inside the unit circle, scaled again by Random.value and the radius, so
		// points lean toward the centre. The next two lines move the 2D y into z so it lies on the
		// ground plane: (0.5, -0.2) with value 0.5 and radius 1 gives (0.25, 0, -0.1).
		this.m_Offset = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.value * this.m_RandomOffsetDistance;
		this.m_Offset.z = this.m_Offset.y;
		this.m_Offset.y = 0f;
	}

	public override void OnForceStop()
	{
	}

	/// <summary>
	/// Turns the CharacterController back on while another state replaces this one; OnResume turns
	/// it off again, but only when the queue asks for colliders to be disabled.
	/// </summary>
	public override void OnReplaced(State _state)
	{
		if (this.m_Target.m_DisableCollider)
		{
			CharacterController component = this.m_Owner.GetComponent<CharacterController>();
			if (component != null)
			{
				component.enabled = true;
			}
		}
	}

	public override bool OnResume(State _state)
	{
		if (this.m_Target.m_DisableCollider)
		{
			CharacterController component = this.m_Owner.GetComponent<CharacterController>();
			if (component != null)
			{
				component.enabled = false;
			}
		}
		return true;
	}

	/// <summary>
	/// Clears the cover and step-out animation values so the entity does not queue in a cover pose.
	/// </summary>
	public override void OnPush()
	{
		this.m_AIEntity.SetDelayedAnimValueInt(AIEntity.m_APcoverState, 0);
		this.m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, false, false);
	}

	/// <summary>
	/// Releases the queue slot only if it is still held, since the handoff path already releases it
	/// and nulls it. It re-enables the CharacterController whether or not m_DisableCollider is set.
	/// </summary>
	protected override void DoPop()
	{
		this.Log(this.GetName() + " Queue Interact ended");
		this.m_AIEntity.SetAnimValue(AIEntity.m_APQueued, false, false);
		if (this.m_QueueNode != null)
		{
			this.m_Target.DeallocateQueue(this.m_QueueNode);
		}
		CharacterController component = this.m_Owner.GetComponent<CharacterController>();
		if (component != null)
		{
			component.enabled = true;
		}
	}

	/// <summary>
	/// Acts only when a GoToPoint or StateLerpToPoint child finishes during movingToStart; other
	/// children and phases are only logged.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
		this.Log(string.Concat(new object[]
		{
			this.GetName(),
			" On Child COmplete  ",
			_state,
			" interaction state ",
			this.m_State
		}));
		if (this.m_AIEntity.m_Locomotion.GetNavStatus() != NavStatus.None)
		{
			this.LogError(this.GetName() + " nav status must be none when OnChildComplete" + this.m_AIEntity.m_Locomotion.GetNavStatus());
		}
		if (_state.GetType() == typeof(GoToPoint) || _state.GetType() == typeof(StateLerpToPoint))
		{
			if (this.m_State == StateQueueInteraction.InteractionState.movingToStart)
			{
				Vector3 a = this.m_Owner.transform.position - this.m_WantPos;
				a.y = 0f;
				// Compares horizontal distance only. If the entity stopped more than 3 units from
				// the intended point, the state force-stops without ever taking a queue slot.
				if (a.magnitude > 3f)
				{
					this.ForceStop(false);
					return;
				}
				this.Log(this.GetName() + " On Child COmplete  reached start Point " + _state);
				this.m_QueueNode = this.m_Target.AllocateQueue(this.m_AIEntity);
				// With nobody ahead, the cap is the last path point.
				this.m_AlongMax = (float)(this.m_Target.m_QueuePos.Length - 1);
				this.m_Along = 0f;
				if (this.m_QueueNode.Previous != null)
				{
					// With people ahead, the cap is m_Queue.Count × spacing back from the path
					// end; for example, a count of 3 and spacing 1.5 put it 4.5 back.
					this.m_AlongMax = Utils.GetDistFromEnd(this.m_Target.m_QueuePos, (float)this.m_Target.m_Queue.Count * this.m_DistBetweenPeople);
				}
				if (this.m_Target.m_DisableCollider)
				{
					CharacterController component = this.m_Owner.GetComponent<CharacterController>();
					if (component != null)
					{
						component.enabled = false;
					}
				}
				// Without m_NavToEndOfQueue, the entity walked straight to the back of the line,
				// so it starts at its cap instead of the path start.
				if (!this.m_Target.m_NavToEndOfQueue)
				{
					this.m_Along = this.m_AlongMax;
				}
				this.m_State = StateQueueInteraction.InteractionState.queuingPaused;
				this.m_WantPos = Utils.GetPosAlongVector3(this.m_Along, this.m_Target.m_QueuePos);
				this.m_AIEntity.FacePositionInstant(this.m_WantPos);
				// Push-in moves it with root motion toward m_WantPos; Update ends this once it is
				// within 0.1 horizontally.
				if (!this.m_Target.m_NavToEndOfQueue)
				{
					this.Log("set pushin");
					this.m_State = StateQueueInteraction.InteractionState.queuingPushIn;
					this.m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0.5f, false);
					this.m_AIEntity.SetRootMotion(true, false);
				}
			}
		}
	}

	public override string ExtraDebugInfo()
	{
		return this.m_Target.name + " " + this.m_State + " using: " + this.m_Target.m_Using;
	}

	/// <summary>
	/// Picks the walk target. With m_NavToEndOfQueue it is the first path point with a 0.2
	/// tolerance. Otherwise it is the last queued entity, or the last path point when the queue is
	/// empty, with a 1.0 tolerance.
	/// </summary>
	private void PushGoTo()
	{
		this.Log(this.m_State + " next goto " + this.m_Target.name);
		if (this.m_State == StateQueueInteraction.InteractionState.movingToStart)
		{
			this.Log(this.GetName() + "Push Goto Start point of basic interaction");
			// Keeps a second GoToPoint child from being added.
			if (base.FindChild(typeof(GoToPoint), false) == null)
			{
				Transform transform = this.m_Target.m_QueuePath[0];
				float goToDist = 0.2f;
				if (!this.m_Target.m_NavToEndOfQueue)
				{
					if (this.m_Target.m_Queue != null && this.m_Target.m_Queue.Count > 0)
					{
						transform = this.m_Target.m_Queue.Last.Value.transform;
					}
					else
					{
						transform = this.m_Target.m_QueuePath[this.m_Target.m_QueuePath.Length - 1];
					}
					goToDist = 1f;
				}
				if (transform != null)
				{
					this.m_WantPos = transform.position;
					GoToPoint goToPoint = new GoToPoint(this.m_Owner, this.m_INavAgent, transform.position, goToDist, this.m_MoveType, false, true);
					base.AddChild(goToPoint, true);
				}
				else
				{
					this.Log(this.GetName() + " start point is null start interaction");
				}
			}
			else
			{
				this.LogError(this.GetName() + "Push Goto Start point of basic interaction but allready have gotopoint as child");
			}
		}
	}

	/// <summary>
	/// Full 3D distance to the entity ahead; callers must make sure m_QueueNode.Previous is not
	/// null.
	/// </summary>
	private float DistanceToPersonInfront()
	{
		Vector3 position = this.m_QueueNode.Previous.Value.transform.position;
		VelleZo.DrawLine(this.m_Owner.position, position, Color.cyan, DebugLineType.StateInteract);
		return (this.m_Owner.position - position).magnitude;
	}

	/// <summary>
	/// Advances m_Along by step through Utils.StepAlongVector3, which also updates m_WantPos. It
	/// clamps to m_AlongMax and recomputes the point if that is overshot. With _startMoving it also
	/// switches to queuingMoving with root motion. It does nothing when already at the cap.
	/// </summary>
	private void TryStepCloser(bool _startMoving, float step)
	{
		if (this.m_Along < this.m_AlongMax)
		{
			Utils.StepAlongVector3(ref this.m_Along, this.m_Target.m_QueuePos, step, ref this.m_WantPos);
			if (this.m_Along > this.m_AlongMax)
			{
				this.m_Along = this.m_AlongMax;
				this.m_WantPos = Utils.GetPosAlongVector3(this.m_Along, this.m_Target.m_QueuePos);
			}
			this.m_AIEntity.FacePositionInstant(this.m_WantPos);
			if (_startMoving)
			{
				this.m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0.5f, false);
				this.m_AIEntity.SetRootMotion(true, false);
				this.Log("TryStepCloser:Start Moving was state " + this.m_State);
				this.m_State = StateQueueInteraction.InteractionState.queuingMoving;
			}
		}
	}

	/// <summary>
	/// Returns false to end the state when the queue has no positions. Otherwise it draws debug
	/// markers for m_Along and m_AlongMax, then runs the phase logic only when no child state is
	/// active and the start has been reached.
	/// </summary>
	public override bool Update()
	{
		if (this.m_Target.m_QueuePos.Length == 0)
		{
			Debug.LogError(this.m_Owner.name + " basic queue interact for state queue has 0 length queue" + this.m_Target.name, this.m_Target.gameObject);
			return false;
		}
		Vector3 v = Utils.GetPosAlongVector3(this.m_Along, this.m_Target.m_QueuePos);
		VelleZo.DrawSphere(v, 0.2f, Color.red, DebugLineType.StateInteract);
		VelleZo.DrawLine(v, this.m_Owner.position + Vector3.up, Color.red, DebugLineType.StateInteract);
		Vector3 v2 = Utils.GetPosAlongVector3(this.m_AlongMax, this.m_Target.m_QueuePos);
		VelleZo.DrawSphere(v2, 0.1f, Color.blue, DebugLineType.StateInteract);
		VelleZo.DrawLine(v2, this.m_Owner.position + Vector3.up, Color.blue, DebugLineType.StateInteract);
		if (!base.HasChildren() && this.m_State != StateQueueInteraction.InteractionState.movingToStart)
		{
			switch (this.m_State)
			{
			case StateQueueInteraction.InteractionState.queuingPaused:
				// At the front, it starts moving if more than 0.1 from m_WantPos. If it is close
				// but still below both the path end (with 0.01 slack) and the cap, it nudges the
				// target 0.5 ahead without moving. Otherwise it has finished queuing.
				if (this.m_QueueNode.Previous == null)
				{
					Vector3 vector = this.m_WantPos - this.m_Owner.position;
					float magnitude = vector.magnitude;
					VelleZo.DrawLine(this.m_Owner.position, this.m_WantPos, Color.red, DebugLineType.StateInteract);
					this.Log(string.Concat(new object[]
					{
						this.GetName(),
						"queuingMoving: m_WantPos ",
						this.m_WantPos,
						" dist ",
						magnitude,
						" along ",
						this.m_Along
					}));
					if (magnitude > 0.1f)
					{
						this.m_AIEntity.FacePositionInstant(this.m_WantPos);
						this.m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0.5f, false);
						this.m_AIEntity.SetRootMotion(true, false);
						this.Log(" Start Moving from paused because too far from out want pos dist " + magnitude + " m_Along " + this.m_Along);
						this.m_State = StateQueueInteraction.InteractionState.queuingMoving;
					}
					else if (this.m_Along < (float)this.m_Target.m_QueuePos.Length - 1f - 0.01f && this.m_Along < this.m_AlongMax)
					{
						this.Log(" close to along but along isnt at the end, so shut it forwards " + this.m_Along + " dist " + magnitude);
						this.TryStepCloser(false, 0.5f);
					}
					else
					{
						this.SetFinishedQueing();
					}
				}
				else
				{
					float num = this.DistanceToPersonInfront();
					// If the gap exceeds the spacing, the target advances by the excess; a gap of
					// 2.5 with spacing 1.5 steps 1.0. Movement starts only if the new target is
					// more than 0.1 away horizontally.
					if (num > this.m_DistBetweenPeople)
					{
						float step = num - this.m_DistBetweenPeople;
						this.TryStepCloser(true, step);
						Vector3 vector2 = this.m_WantPos - this.m_Owner.position;
						vector2.y = 0f;
						float magnitude2 = vector2.magnitude;
						this.Log(string.Concat(new object[]
						{
							this.GetName(),
							"start queuingMoving: m_WantPos ",
							this.m_WantPos,
							" dist ",
							num,
							" along ",
							this.m_Along
						}));
						if (magnitude2 > 0.1f)
						{
							this.m_AIEntity.FacePositionInstant(this.m_WantPos);
							this.m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0.5f, false);
							this.m_AIEntity.SetRootMotion(true, false);
							this.Log(" Start Moving from paused because too far from out want pos dist " + num + " m_Along " + this.m_Along);
							this.m_State = StateQueueInteraction.InteractionState.queuingMoving;
						}
					}
				}
				break;
			// Once within 0.1 of the push-in target, it marks itself queued, stops root motion,
			// and turns to face along the path at m_Along.
			case StateQueueInteraction.InteractionState.queuingPushIn:
			{
				this.m_AIEntity.FacePositionInstant(this.m_WantPos);
				Vector3 vector2 = this.m_WantPos - this.m_Owner.position;
				vector2.y = 0f;
				float magnitude2 = vector2.magnitude;
				VelleZo.DrawLine(this.m_Owner.position + Vector3.up * 1.1f, this.m_WantPos + Vector3.up * 1.1f, Color.magenta, DebugLineType.StateInteract);
				if (magnitude2 < 0.1f)
				{
					this.m_AIEntity.SetAnimValue(AIEntity.m_APQueued, true, false);
					this.Log(string.Concat(new object[]
					{
						this.GetName(),
						"finihshed pushing in: m_WantPos ",
						this.m_WantPos,
						" dist ",
						magnitude2,
						" along ",
						this.m_Along
					}));
					this.m_State = StateQueueInteraction.InteractionState.queuingPaused;
					this.m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0f, false);
					this.m_AIEntity.SetRootMotion(false, false);
					// The normalised approach direction is passed by ref to
					// GetDirectionAlongArray, and the result is what the entity faces.
					vector2.Normalize();
					Utils.GetDirectionAlongArray(this.m_Along, this.m_Target.m_QueuePos, ref vector2, true);
					this.m_AIEntity.FaceDirectionInstant(vector2, false);
				}
				break;
			}
			case StateQueueInteraction.InteractionState.queuingMoving:
			{
				this.m_AIEntity.FacePositionInstant(this.m_WantPos);
				// With someone ahead, it pauses as soon as it is within the spacing. Otherwise the
				// target keeps advancing by 0.5 (up to the cap) each frame, and it pauses on
				// reaching the target.
				if (this.m_QueueNode.Previous != null)
				{
					VelleZo.DrawLine(this.m_QueueNode.Previous.Value.transform.position + Vector3.up, this.m_Owner.position + Vector3.up, Color.green, DebugLineType.StateInteract);
					float num2 = this.DistanceToPersonInfront();
					if (num2 <= this.m_DistBetweenPeople)
					{
						this.Log(string.Concat(new object[]
						{
							this.GetName(),
							"queuingMoving: too slose to person in front m_WantPos Set Paused ",
							this.m_WantPos,
							" distPersonInFront ",
							num2,
							" along ",
							this.m_Along
						}));
						this.StartPauseMode();
						return true;
					}
					this.TryStepCloser(false, 0.5f);
					Vector3 vector3 = this.m_WantPos - this.m_Owner.position;
					vector3.y = 0f;
					float magnitude3 = vector3.magnitude;
					if (magnitude3 < 0.1f)
					{
						this.StartPauseMode();
					}
				}
				else
				{
					Vector3 vector4 = this.m_WantPos - this.m_Owner.position;
					vector4.y = 0f;
					float magnitude3 = vector4.magnitude;
					VelleZo.DrawLine(this.m_Owner.position, this.m_WantPos, Color.red, DebugLineType.StateInteract);
					this.Log(string.Concat(new object[]
					{
						this.GetName(),
						"queuingMoving: m_WantPos ",
						this.m_WantPos,
						" dist ",
						magnitude3,
						" along ",
						this.m_Along
					}));
					// At the front, on arrival it tries to step the target 0.5 further. Only when
					// StepAlongVector3 returns false is arrival rechecked against the possibly
					// updated m_WantPos, and it finishes within 0.1.
					if (magnitude3 < 0.1f && !Utils.StepAlongVector3(ref this.m_Along, this.m_Target.m_QueuePos, 0.5f, ref this.m_WantPos))
					{
						vector4 = this.m_WantPos - this.m_Owner.position;
						vector4.y = 0f;
						magnitude3 = vector4.magnitude;
						if (magnitude3 < 0.1f)
						{
							this.SetFinishedQueing();
							return true;
						}
					}
					// Debug-only check: a negative dot between facing and the direction to the
					// target means the instant turn below exceeds 90 degrees, which is logged as
					// an error.
					if (DebugOptions.ms_DebugEnabled)
					{
						Vector3 vector5 = this.m_WantPos - this.m_Owner.position;
						vector5.Normalize();
						Vector3 forward = this.m_Owner.forward;
						Vector3 vector6 = vector5;
						forward.y = 0f;
						vector6.y = 0f;
						forward.Normalize();
						vector6.Normalize();
						float num3 = Mathf.Clamp(Vector3.Dot(forward, vector6), -1f, 1f);
						if (num3 < 0f)
						{
							this.LogError(" excessive instant rotation " + num3 + " dist " + magnitude3);
						}
					}
					this.m_AIEntity.FacePositionInstant(this.m_WantPos);
				}
				break;
			}
			case StateQueueInteraction.InteractionState.queuingWaitingAtFront:
			{
				// When the BasicInteractable on the queue's object has m_Using == 0, the state is
				// replaced by StateBasicInteraction. The slot is released and nulled so DoPop does
				// not release it again, and Update returns false.
				BasicInteractable component = this.m_Target.GetComponent<BasicInteractable>();
				if (component != null && component.m_Using == 0)
				{
					this.Log("Finihsed queueing ");
					base.ReplaceState(new StateBasicInteraction(this.m_Owner, this.m_Target.GetComponent<BasicInteractable>(), false, MoveType.WALK, null, true, true));
					this.m_Target.DeallocateQueue(this.m_QueueNode);
					this.m_QueueNode = null;
					return false;
				}
				break;
			}
			default:
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// Stops in place: queued animation on, speed 0, root motion off, phase paused.
	/// </summary>
	private void StartPauseMode()
	{
		this.m_AIEntity.SetAnimValue(AIEntity.m_APQueued, true, false);
		this.m_State = StateQueueInteraction.InteractionState.queuingPaused;
		this.m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0f, false);
		this.m_AIEntity.SetRootMotion(false, false);
	}

	/// <summary>
	/// Stops movement and waits at the front for the interactable to become free.
	/// </summary>
	private void SetFinishedQueing()
	{
		this.Log(this.GetName() + "Finished queuing: m_WantPos " + this.m_WantPos + " along " + this.m_Along);
		this.m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0f, false);
		this.m_AIEntity.SetRootMotion(false, false);
		this.m_State = StateQueueInteraction.InteractionState.queuingWaitingAtFront;
	}

	public void OnPoppedCallback(State _state)
	{
	}

	public override bool CanPushState(State s)
	{
		return true;
	}

	/// <summary>
	/// ACTION_POSITION_IN_QUEUE_CHANGED carries the new place in m_Importance. The cap is
	/// recomputed as that value × spacing back from the end, so 2 with spacing 1.5 is 3 units back.
	/// It returns false in every case.
	/// </summary>
	public override bool HandleMessage(Message _msg)
	{
		if (_msg.m_Type != EventMessageType.ACTION_POSITION_IN_QUEUE_CHANGED)
		{
			return false;
		}
		float importance = _msg.m_Importance;
		this.m_AlongMax = Utils.GetDistFromEnd(this.m_Target.m_QueuePos, importance * this.m_DistBetweenPeople);
		this.Log("moved pos in queue to " + importance);
		return false;
	}

	/// <summary>
	/// Phases in the order they are normally reached.
	/// </summary>
	private enum InteractionState
	{
		movingToStart,
		queuingPushIn,
		queuingPaused,
		queuingMoving,
		queuingMovingFinal,
		queuingWaitingAtFront
	}
}
