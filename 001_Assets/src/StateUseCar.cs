/*
 * Walks an AI character to one door of a car and runs the enter sequence, or runs the exit
 * sequence when told to. On push, Goto works out the door position and adds a GoToPoint child, or
 * starts the door sequence at once when close enough. OnChildComplete repeats this until the
 * character stands within 1 m of the door of a parked car. Entry and exit run as coroutines on the
 * AIEntity. They report back to Update through m_WaitCoRoutine: 1 while a sequence runs, 2 after
 * entry and 3 after exit, and on 3 Update returns false. m_GettingInorOutCar blocks a second exit
 * request while a sequence is under way.
 */
using UnityEngine;
using System.Collections;

public class StateUseCar : State 
{
	private Transform m_Target;
	private CarAI m_Car;
	private float m_Timer = 0f;
	private int m_Door;
	private Vector3 m_DoorPos;
	private GoToPoint m_Goto = null;
	private int m_WaitCoRoutine = 0;
	private Coroutine m_UseCarDoorRoutine = null;
	private bool m_WaitPark = false;
	public bool m_GettingInorOutCar = false;
	
	public StateUseCar(Transform _owner, Transform _target, int _door) : base(_owner,false)
	{
		m_Layer = StateLayer.DRIVING;
		m_Target = _target;
		m_Door = _door;
		m_Car = m_Target.GetComponent<CarAI>();
	}
	
	/// <summary>
	/// Bit 0 of the door index picks the side, 1.8 m along +right when set and along -right when
	/// clear. Bit 1 picks the row, 1.3 m back when set and 0.2 m back when clear. For example, door
	/// 3 gives local (1.8, 0, -1.3). In world space the point is also lowered 1 m.
	/// </summary>
	public static Vector3 CalcDoorPos(Transform _target, int _doorIndex, bool _worldSpace)
	{
		Vector3 doorDir = Vector3.zero;
		if((_doorIndex & 1) != 0)
		{
			doorDir += Vector3.right * 1.8f;
		}else
		{
			doorDir -= Vector3.right * 1.8f;
		}
		if((_doorIndex & 2) != 0)
		{
			doorDir -= Vector3.forward * 1.3f;			
		}else
		{
			doorDir -= Vector3.forward * 0.2f;			
		}
		if(_worldSpace)
		{
			doorDir = _target.TransformPoint(doorDir);
			doorDir.y -= 1f;
		}
		return doorDir;
	}
	
	public override bool HandleMessage(Message _msg)
	{
		switch(_msg.m_Type)
		{
		case EventMessageType.ACTION_EXIT_VEHICLE:
			if(m_GettingInorOutCar)
			{
				return true;
			}
			if(DebugOptions.ms_DebugEnabled) Log("ACTION_EXIT_VEHICLE message");
			// A car that is moving is first forced to park; Update watches m_WaitPark and starts
			// ExitCar once m_Parked is true.
			if(m_Car.m_Parked || m_Car.m_ParkInStreet)
			{
				m_GettingInorOutCar = true;
				m_AIEntity.StartCoroutine(ExitCar());
				m_WaitCoRoutine = 1;
			}else
			{
				m_WaitPark = true;
				m_Car.m_ForcePark = true;
			}
			return true;
		case EventMessageType.ACTION_STOP:
			// Stop is acted on only while walking to the door, not once the character is inside.
			if(m_AIEntity.m_InCar == null &&  m_Goto != null)
			{
				m_Goto = null;
				if(DebugOptions.ms_DebugEnabled) Log(m_Owner.name + "goto point HandleMessage ACTION_STOP");
				ForceStop();
			}
			return false;
		case EventMessageType.ACTION_YOUR_CAR_EXPLODED:
			// Cancels any entry in progress and clears both enter flags. The character is then
			// knocked back along the direction from the blast cause to itself.
			StopUseCarDoor();
			m_Car.RemoveOccupant(m_AIEntity,m_Owner.position);
			m_AIEntity.SetAnimValue(AIEntity.m_APEnterCarL,false);
			m_AIEntity.SetAnimValue(AIEntity.m_APEnterCarR,false);
			m_AIEntity.CrossFadeTo("Idle_01",0.2f);
			Vector3 faceDirection = m_Owner.position - _msg.m_Cause.position;
			faceDirection.Normalize();
			this.ReplaceState(new StateKnockBack(m_Owner,faceDirection,2f));
			return true;
		}
		return false;
	}

	public override void OnReplaced( State _state )
	{
	}

	public override void OnPush()
	{
		Goto();
	}

	protected override void DoPop()
	{
		if(DebugOptions.ms_DebugEnabled)
		{
			Log(m_Car +" StateUseCar:DoPop "  + m_GettingInorOutCar + " " +  Utils.GetStackTrace(5));
		}
		// Both checks only log; the pop still closes the door and continues.
		if(m_Car!=null && m_Car.HasOccupant(m_AIEntity) || m_GettingInorOutCar)
		{
			m_AIEntity.LogError(
								m_AIEntity + " popping use car but we are still an occupant "    + m_Car);
		}
		StopUseCarDoor();
		if((m_Door & 1) != 0)
		{
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorCloseL);
		}else
		{
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorCloseR);
		}
		if(m_Car.m_Occupants.Contains(m_AIEntity))
		{
			Debug.LogError("popping usecar but still in car" + m_Car);
		}
		// Zeroing pitch and roll, and keeping yaw, stands the character upright whatever tilt it
		// had.
		Vector3 euler2;
		euler2 = m_Owner.rotation.eulerAngles;
		euler2.x = 0f;
		euler2.z = 0f;
		m_Owner.rotation = Quaternion.Euler( euler2 );  
	}

	public override bool OnResume( State _state )
	{
		SetTaskImportance(1.2f);
		return true;
	}

	public override void OnChildComplete(State _state)
	{
		Vector3 deltaPosDT = m_DoorPos - m_Owner.position;
		deltaPosDT.y = 0f;
		
		// The door position is measured on the horizontal plane only. Any other child state, or a
		// car that is not yet parked, sends the character back through Goto.
		if(_state is GoToPoint && deltaPosDT.magnitude < 1f &&  m_Car.m_Parked)
		{
			StartUseCarDoor();
		}else
		{
			Goto();
		}
	}

	private void Goto()
	{
		m_DoorPos = CalcDoorPos(m_Target,m_Door,true);
		
		Vector3 deltaPosDT = m_Owner.transform.position - m_DoorPos;
		// Height differences under 2 m are ignored, so a slope does not keep the character
		// walking. A larger gap still counts toward the distance.
		if(Mathf.Abs(deltaPosDT.y) < 2f)
		{
			deltaPosDT.y = 0f;
		}

		float dist = deltaPosDT.magnitude;
		if(DebugOptions.ms_DebugEnabled)
		{
			Log("Dist to car " + dist + " delta "+deltaPosDT);
		}
		// More than 2 m away the character runs, between 0.3 and 2 m it walks, and closer than
		// that the door sequence starts at once.
		if(dist > 2f)
		{
			AddChild( m_Goto = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_DoorPos, 0f, MoveType.RUN, false,true),true );
		}else if(dist > 0.3f )
		{
			AddChild( m_Goto = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_DoorPos, 0f, MoveType.WALK, false,true),true );
		}else
		{
			StartUseCarDoor();
		}
	}

	private void StartUseCarDoor()
	{
		m_GettingInorOutCar = true;
		m_AIEntity.m_InCar = m_Car;
		if(DebugOptions.ms_DebugEnabled)
		{
			Log("start use car door");
		}
		Vector3 faceDirection;
		// The even-numbered doors lie on the car's -right side, so facing +right turns the
		// character toward the car; the odd doors face the other way.
		if((m_Door & 1) == 0)
		{		
			faceDirection = m_Target.transform.right;
		}else
		{
			faceDirection = -m_Target.transform.right;
		}
		m_AIEntity.SetForceFaceDir( faceDirection, 720f,false );
		m_UseCarDoorRoutine = m_AIEntity.StartCoroutine(UseCarDoor());
		// Update now waits on the coroutine rather than the timer.
		m_WaitCoRoutine = 1;
		m_Timer = 1f;
	}

	// Stops an entry still running and undoes what it began: the door count that holds the car,
	// the root motion and the character's controller and car link.
	private void StopUseCarDoor()
	{
		if(m_UseCarDoorRoutine == null)
		{
			return;
		}
		m_AIEntity.StopCoroutine(m_UseCarDoorRoutine);
		m_UseCarDoorRoutine = null;
		// m_UseCarDoorRoutine is nulled both here and at the end of UseCarDoor, so m_DoorsInUse is
		// decremented only once per entry.
		m_Car.m_DoorsInUse--;
		m_AIEntity.SetRootMotion(false);
		m_AIEntity.ChangeCarUse(false, m_Car);
	}

	public override bool Update()
	{
		if(m_Target == null) return false;
		if(m_WaitPark)
		{
			if(m_Car.m_Parked)
			{
				m_GettingInorOutCar = true;
				m_AIEntity.StartCoroutine(ExitCar());
				m_WaitCoRoutine = 1;
				m_WaitPark = false;
			}else
			{
				return true;
			}
		}
		if(HasChildren()) return true;
		// After ExitCar sets the value to 3, the next Update returns false. Values 1 and 2 keep
		// the state running.
		if(m_WaitCoRoutine == 3) return false;
		if(m_WaitCoRoutine == 1)
		{
			return true;
		}
		if(m_WaitCoRoutine == 2)
		{
			return true;
		}
		if(m_Timer > 0f)
		{
			m_Timer -= Time.deltaTime;
			if(m_Timer < 0)
			{
				m_Target.GetComponent<CarAI>().AddOccupant(m_AIEntity);
			}
		}
		return true;
	}

	public IEnumerator UseCarDoor()
	{
		if(DebugOptions.ms_DebugEnabled) Log("UseCarDoor coRoutine");
		// The controller is switched off so root motion can carry the character into the seat.
		CharacterController cc = m_AIEntity.GetComponent<CharacterController>();
		if(cc != null)
		{
			cc.enabled = false;
		}
		m_Car.m_DoorsInUse++;
		m_AIEntity.SetRootMotion(true);

		Vector3 wantPos = m_Car.transform.position;
		// The target point is the car's centre at the character's height plus 0.37 m.
		wantPos.y = m_Owner.position.y + 0.37f;
		Vector3 pos = CalcDoorPos(m_Target,m_Door,true);
		Vector3 deltaPosDT = m_Owner.transform.position - pos;
		if(DebugOptions.ms_DebugEnabled)
		{
			Log(" distance to car "+deltaPosDT);
		}

		m_Car.StartEnterVehicle(wantPos);

		SECTR_AudioSystem.Play(AudioManager.Get().m_CarDoorOpen,m_Car.transform,Vector3.zero,false);
				
		if((m_Door & 1) == 0)
		{
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorOpenL);
		}else
		{
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorOpenR);
		}

		// The sequence opens the door and waits 1–1.3 s, plays the enter animation and waits 0.7
		// s, then closes the door and waits 3 s. The character becomes an occupant after about
		// 4.7–5 s.
		yield return new WaitForSeconds(1f + Random.Range(0f,0.3f));
				
		if((m_Door & 1) == 0)
		{
			m_AIEntity.SetAnimValue(AIEntity.m_APEnterCarL,true);
		}else
		{
			m_AIEntity.SetAnimValue(AIEntity.m_APEnterCarR,true);
		}
		yield return new WaitForSeconds(0.7f);
		//close doors
		if((m_Door & 1) == 0)
		{		
			m_Car.RequestCloseDoor(true);
		}else
		{
			m_Car.RequestCloseDoor(false);
		}
		yield return new WaitForSeconds(3f);

		if(DebugOptions.ms_DebugEnabled)
		{
			VelleZo.Log(m_AIEntity.name +" in Car disable renderer " );
		}

		m_Car.AddOccupant(m_AIEntity);		

		m_AIEntity.SetRootMotion(false);
		m_Car.FinishEnterVehicle();
		m_WaitCoRoutine = 2;		
		m_UseCarDoorRoutine = null;
		m_Car.m_DoorsInUse--;
		m_GettingInorOutCar = false;
		if(DebugOptions.ms_DebugEnabled) Log("UseCarDoor coRoutine End");
	}

	public IEnumerator ExitCar()
	{
		if(DebugOptions.ms_DebugEnabled) Log("ExitCar coRoutine");
		if(m_Car.m_Parked == false)
		{
			Debug.LogError("car never actually parked"+m_Car);
		}
		// The occupant is removed at once, before any animation plays.
		m_Car.RemoveOccupant(m_AIEntity,m_Owner.position);
		m_AIEntity.SetRootMotion(true);

		SECTR_AudioSystem.Play(AudioManager.Get().m_CarDoorOpen,m_Car.transform,Vector3.zero,false);

		if((m_Door & 1) == 0)
		{		
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorOpenL);
		}else
		{		
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorOpenR);
		}
		// The door opens, then 1 s passes before the exit animation, 2 s before the door closes
		// and 1 s before the character is released: 4 s in all.
		yield return new WaitForSeconds(1);

		if((m_Door & 1) == 0)
		{
			m_AIEntity.SetAnimValue(AIEntity.m_APExitCarL,true);
		}else
		{
			m_AIEntity.SetAnimValue(AIEntity.m_APExitCarR,true);
		}
		yield return new WaitForSeconds(2f);
		
		SECTR_AudioSystem.Play(AudioManager.Get().m_CarDoorClose,m_Car.transform,Vector3.zero,false);

		if((m_Door & 1) == 0)
		{
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorCloseL);
		}else
		{
			m_Car.SetAnimTrigger(AIEntity.m_APCarDoorCloseR);
		}
		yield return new WaitForSeconds(1);

		m_AIEntity.SetRootMotion(false);
		Vector3 floor = m_Owner.transform.position;
		// The character snaps to the floor position only if one is found; otherwise it stays where
		// the animation left it.
		if(AIEntity.GetFloorPos(ref floor))
		{
			m_Owner.transform.position = floor;
		}
		CharacterController cc = m_AIEntity.GetComponent<CharacterController>();
		if(cc != null)
		{
			cc.enabled = true;
		}
		m_WaitCoRoutine = 3;

		m_Car.FinishEnterVehicle();
		m_GettingInorOutCar = false;
		if(DebugOptions.ms_DebugEnabled) Log("ExitCar coRoutine End");
	}
}
