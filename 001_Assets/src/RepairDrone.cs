/*
 * An AI drone that, when given a Health target, pushes a Repair state and moves to within 1 unit
 * of that target. When its movement layer empties, it tells its manager the repair is finished and
 * starts wandering. Network serialization only defers to the base class.
 */
using UnityEngine;
using UnityEngine.Networking;

public class RepairDrone : AIEntity
{
	private Health m_repair_target;
	
	private RepairDroneManager m_manager = null;
	
	/// <summary>
	/// Must be called before the first Update or Death, because both call the manager without a
	/// null check.
	/// </summary>
	public void Set_manager(RepairDroneManager m)
	{
		m_manager = m;
	}
	
	private new void Awake()
	{
		base.Awake();
	}
	
	void Update()
	{
		State state = null;
		
		state = m_Stack.Peek(StateLayer.MOVEMENT);
		// If the top movement state is Repair and the target is more than 1 unit away, a GoToPoint
		// state is pushed to close the gap.
		if((state is Repair) == true)
		{
			Vector3 pos = (state as Repair).m_target.position;
			if((transform.position - pos).magnitude > 1f)
			{
				m_Stack.Push(new GoToPoint(transform, m_Locomotion, pos, 1f, MoveType.NONE, false, true), null);
			}
		}
		
		// An empty movement layer means there is nothing left to do, so the manager is told and
		// Wander becomes the new state.
		if(m_Stack.Peek(StateLayer.MOVEMENT) == null)
		{
			m_manager.Repair_finished(this);
			
			m_Stack.Push(new Wander(transform,m_Locomotion), null);
		}
	}
	
	// The drone's own Update gives it a wander once its movement ends.
	protected override void AddBaseState()
	{
	}
	
	public void Repair_object(Transform t)
	{
		// Objects without a Health component are ignored.
		Health h = t.GetComponent<Health>();
		if(h != null)
		{
			Repair_object(h);
		}
	}
	
	public void Repair_object(Health h)
	{
		m_repair_target = h;
		m_Stack.Push(new Repair(transform, 1f, h), null);
	}
	
	public Health Get_target()
	{
		return m_repair_target;
	}
	
	public void Death()
	{
		m_manager.Repair_drone_destroyed(this);
		
		Manager.Destroy(this.gameObject);
	}

	
	private void UNetVersion() {}

	
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		bool result_ = false;


		result_ |= base.OnSerialize(writer, forceAll);


		return result_;
	}

	
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
	}



}
