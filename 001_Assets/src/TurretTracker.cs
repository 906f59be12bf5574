/*
 * Turns a turret's yaw and pitch transforms toward a tracked transform, a fixed point, or an idle
 * sweep, within angle limits and speed caps. Awake adds fixed base objects copying each joint's
 * starting pose as the rest frame for limits. Each UpdateLogic call advances a blend timer, takes
 * the direction from the weapon to the target, then steps yaw and pitch: the direction is
 * projected onto the joint's plane, clamped to its maximum angle, and approached at a capped rate.
 */
using UnityEngine;

public class TurretTracker : MonoBehaviour
{
	private Transform m_WeaponYawBase;
	public Transform m_WeaponYaw;
	public Transform m_WeaponYawTrackFrom;

	private Transform m_WeaponPitchBase;
	public Transform m_WeaponPitch;

	public Transform m_Weapon;

	public float m_MaxYaw = 10;
	public float m_MaxPitch = 5;

	public float m_MaxYawSpeed = 35;
	public float m_MaxPitchSpeed = 25;

	public bool m_YawEnabled = true;
	public bool m_PitchEnabled = true;

	/// <summary>
	/// Seconds for one full idle sweep, set in Awake.
	/// </summary>
	private float m_YawCycleTime, m_PitchCycleTime;

	public Transform HACK_TARGET;
	public bool HACK_TRACKING = false;

	Transform m_TrackingTarget;
	private Vector3 m_TargetPos = Vector3.zero;

	float m_LastLogicTime = 0;
	float m_DebugLogTimer = 0;

	/// <summary>
	/// Runs from 0 to m_BlendToTargetTime, rising while a target exists and falling otherwise; its
	/// fraction weights target against idle sweep.
	/// </summary>
	private float m_BlendToTargetTimer = 0;
	private float m_BlendToTargetTime = 1;

	private Vector3 m_dirToTargetPrev = Vector3.one;

	/// <summary>
	/// Picks which yaw limit the no-target direction uses; flipped each time yaw nearly reaches its
	/// goal.
	/// </summary>
	private bool m_IdleLeft = true;


	void Awake ()
	{
		// Four limits' worth of travel at full speed: 10 * 4 / 35 gives about 1.14 seconds. A zero
		// speed gives an infinite or NaN cycle.
		m_YawCycleTime = m_MaxYaw * 4 / m_MaxYawSpeed;
		m_PitchCycleTime = m_MaxPitch * 4 / m_MaxPitchSpeed;

		if (m_YawEnabled)
		{
			// The base is a sibling with the joint's starting pose, so it stays put as the joint
			// rotates and keeps the limits fixed to the parent.
			GameObject go = new GameObject ( "YawBase" );
			go.transform.position= m_WeaponYaw.position;
			go.transform.rotation = m_WeaponYaw.rotation;
			go.transform.parent = m_WeaponYaw.parent;
			m_WeaponYawBase = go.transform;
		}

		if (m_PitchEnabled)
		{
			GameObject go = new GameObject ( "PitchBase" );
			go.transform.position= m_WeaponPitch.position;
			go.transform.rotation = m_WeaponPitch.rotation;
			go.transform.parent = m_WeaponPitch.parent;
			m_WeaponPitchBase = go.transform;
		}
	}

	// Use this for initialization
	void Start ()
	{
	
	}

	
	public void SetTarget ( Transform target )
	{
		m_TrackingTarget = target;
	}
	
	/// <summary>
	/// The tracked transform, if set, still takes priority over this point.
	/// </summary>
	public void SetTarget ( Vector3 pos )
	{
		m_TargetPos = pos;
	}

	public void UpdateLogic ( AIEntity _owner )
	{
		float lastLogicTime = m_LastLogicTime;
		m_LastLogicTime = Manager.GameTime;
		float interval = m_LastLogicTime - lastLogicTime;
		// Turn steps and blending use Time.deltaTime, so each call advances by the current frame's
		// delta.
		DoTargetBlendTimer();

		Vector3 dirToTarget = GetDirToTarget ( m_Weapon.position );
		
		YawLogic ( dirToTarget, _owner );
		
		PitchLogic ( Time.deltaTime, dirToTarget, _owner );
	}

	private void DoTargetBlendTimer ()
	{
		if ( HasTarget () )
		{
			m_BlendToTargetTimer += Time.deltaTime;
		}
		else
		{
			m_BlendToTargetTimer -= Time.deltaTime;
		}

		m_BlendToTargetTimer = Mathf.Clamp ( m_BlendToTargetTimer, 0, m_BlendToTargetTime );
	}

	public bool HasTarget ()
	{
		// Vector3.zero is the no-point value, so a fixed point at the world origin counts as no
		// target.
		return ( m_TrackingTarget != null || m_TargetPos != Vector3.zero );
	}

	public Transform GetTarget ()
	{
		return m_TrackingTarget;
	}
	
	
	/** 
	 *  Basic Aim toward a point in the world 
	 **/
	private void AimAtTargetLogic ( Vector3 dirToTarget)
	{
	}

	/**
	 * Calculate the AI's yaw in the horizontal plane - targeting and idle variation
	 **/
	private void YawLogic ( Vector3 dirToTarget, AIEntity _owner )
	{
		if ( m_YawEnabled )
		{
			Vector3 idleTarget = GetDesiredIdleYawLookAtDir();
			// Slerp weights idle sweep against target by the blend fraction; halfway through the
			// blend the goal lies midway between them.
			YawLogic ( Time.deltaTime, Vector3.Slerp ( idleTarget, dirToTarget, Mathf.Clamp01 ( m_BlendToTargetTimer / m_BlendToTargetTime ) ), _owner);
		}
	}


	private Vector3 GetDesiredIdleYawLookAtDir ()
	{
		float progress = GetYawProgress();
		// Sine swings the idle angle between -m_MaxYaw and +m_MaxYaw about the base forward;
		// progress 0.25 gives +m_MaxYaw.
		float angle = Mathf.Sin ( progress * Mathf.PI * 2 ) * m_MaxYaw;
		
		Vector3 idleTarget = Quaternion.AngleAxis ( angle, m_WeaponYawBase.up ) * m_WeaponYawBase.forward;

		return idleTarget;
	}


	private float GetYawProgress ()
	{
		return Mathf.Clamp01( ( Manager.GameTime % m_YawCycleTime ) / m_YawCycleTime  );
	}


	private Vector3 YawLogic ( float delta, Vector3 dirToTarget, AIEntity _owner )
	{
		if ( m_YawEnabled )
		{
			float angle = Vector3.Angle ( m_WeaponYawBase.up, dirToTarget.normalized);
			
			// Rotating by 90 minus the angle to base up, about the axis perpendicular to both,
			// drops the direction into the base's horizontal plane with its length kept; 30
			// degrees above level is an angle of 60 and a 30 degree turn down.
			Vector3 targetLatLongtudeDirection = 
				Quaternion.AngleAxis ( 90 - angle, 
				       Vector3.Cross ( m_WeaponYawBase.up, dirToTarget.normalized) ) 
				* dirToTarget;
				
			Vector3 yawBaseTargetDir = targetLatLongtudeDirection;
			float angleFromCenter = Vector3.Angle ( m_WeaponYawBase.forward, targetLatLongtudeDirection.normalized);
			if ( angleFromCenter > m_MaxYaw)
			{
				// Rotates back toward base forward by the overshoot, leaving it exactly on the
				// limit: 25 degrees out with a limit of 10 turns by -15.
				yawBaseTargetDir = Quaternion.AngleAxis (  m_MaxYaw - angleFromCenter, 
				                               Vector3.Cross ( m_WeaponYawBase.forward, targetLatLongtudeDirection.normalized) ) 
				*  yawBaseTargetDir;
			}

			// Turn rate in degrees per second is five times the remaining angle, capped at
			// m_MaxYawSpeed: 4 degrees off gives 20, 20 off gives 100, capped to 35 by default.
			float maxYawTurn = Mathf.Min ( Vector3.Angle ( m_WeaponYaw.forward, yawBaseTargetDir ) * 5, m_MaxYawSpeed );
			// With a cap of at least 1, this means within 0.2 degrees of the goal; the idle side
			// then flips so the no-target direction moves to the other limit.
			if ( maxYawTurn < 1 )
			{
				m_IdleLeft = !m_IdleLeft;
			}
			Vector3 yawTargetDir = 
				Quaternion.AngleAxis ( maxYawTurn * delta, 
				                      Vector3.Cross ( m_WeaponYaw.forward, yawBaseTargetDir.normalized) )
				         * m_WeaponYaw.forward;

			m_WeaponYaw.LookAt ( m_WeaponYaw.position + yawTargetDir, m_WeaponYawBase.up );

			if ( DebugOptions.ms_DebugEnabled )
			{
				if ( m_TrackingTarget != null )
				{
					VelleZo.DrawLine ( m_WeaponYaw.position, m_TrackingTarget.transform.position, Color.yellow, DebugLineType.Turret );
				}

				VelleZo.DrawLine ( m_WeaponYawBase.position, 
				                   m_WeaponYawBase.position + Quaternion.AngleAxis ( m_MaxYaw, m_WeaponYawBase.up ) 
				                   * m_WeaponYawBase.forward 
				                   * targetLatLongtudeDirection.magnitude, Color.magenta, DebugLineType.Turret ); 
				
				VelleZo.DrawLine ( m_WeaponYawBase.position, 
				                   m_WeaponYawBase.position + Quaternion.AngleAxis ( -m_MaxYaw, m_WeaponYawBase.up ) 
				                   * m_WeaponYawBase.forward 
				                   * targetLatLongtudeDirection.magnitude, Color.magenta, DebugLineType.Turret ); 

				VelleZo.DrawLine ( m_WeaponYawBase.position, 
				                  m_WeaponYawBase.position + m_WeaponYawBase.forward 
				                  * targetLatLongtudeDirection.magnitude, new Color ( 1,0.5f,0.5f ), DebugLineType.Turret ); 

				VelleZo.DrawLine ( m_WeaponYaw.position, 
				                   m_WeaponYaw.position + m_WeaponYaw.forward 
				                   * targetLatLongtudeDirection.magnitude, Color.white, DebugLineType.Turret ); 

				VelleZo.DrawLine ( m_WeaponYaw.position, m_WeaponYaw.position + dirToTarget, Color.cyan, DebugLineType.Turret );
				VelleZo.DrawLine ( m_WeaponYaw.position, m_WeaponYaw.position + targetLatLongtudeDirection, Color.red, DebugLineType.Turret );
			}
		}

		return dirToTarget;
	}

	/**
	 * Calculate the AI's pitch in the vertical plane - targeting and idle variation
	 **/
	private Vector3 PitchLogic ( float delta, Vector3 dirToTarget, AIEntity _owner )
	{
		if ( m_PitchEnabled )
		{
			// Same projection as yaw but about base right, so the direction lands in the base's
			// forward-up plane; pitch gets no idle blend.
			float angle = Vector3.Angle ( m_WeaponPitchBase.right, dirToTarget.normalized );

			Vector3 targetLongtudeDirection = 
				Quaternion.AngleAxis ( 90 - angle, 
				                      Vector3.Cross ( m_WeaponPitchBase.right, dirToTarget.normalized) ) 
						* dirToTarget;

			Vector3 pitchBaseTargetDir = targetLongtudeDirection;
			float angleFromCenter = Vector3.Angle ( m_WeaponPitchBase.forward, targetLongtudeDirection.normalized);

			if ( angleFromCenter > m_MaxPitch)
			{
				pitchBaseTargetDir = Quaternion.AngleAxis ( m_MaxPitch - angleFromCenter, 
				                                               Vector3.Cross ( m_WeaponPitchBase.forward, targetLongtudeDirection.normalized)  ) 
					* pitchBaseTargetDir;
			}
				
			// Same rate rule as yaw, capped by m_MaxPitchSpeed, with no idle-side flip.
			float maxPitchTurn = Mathf.Min ( Vector3.Angle ( m_WeaponPitch.forward, pitchBaseTargetDir ) * 5, m_MaxPitchSpeed );
			Vector3 pitchTargetDir = 
				Quaternion.AngleAxis ( maxPitchTurn * delta, 
				                      Vector3.Cross ( m_WeaponPitch.forward, pitchBaseTargetDir.normalized) )
					* m_WeaponPitch.forward;
			
			m_WeaponPitch.LookAt ( m_WeaponPitch.position + pitchTargetDir, m_WeaponPitchBase.up );
			
			if ( DebugOptions.ms_DebugEnabled )
			{
				VelleZo.DrawLine ( m_WeaponPitchBase.position, m_WeaponPitchBase.position+Quaternion.AngleAxis ( m_MaxPitch, m_WeaponPitchBase.right ) * m_WeaponPitchBase.forward * targetLongtudeDirection.magnitude, Color.grey, DebugLineType.Turret );
				VelleZo.DrawLine ( m_WeaponPitchBase.position, m_WeaponPitchBase.position+Quaternion.AngleAxis ( -m_MaxPitch, m_WeaponPitchBase.right ) * m_WeaponPitchBase.forward * targetLongtudeDirection.magnitude, Color.grey, DebugLineType.Turret );
				
				VelleZo.DrawLine ( m_WeaponPitchBase.position, m_WeaponPitchBase.position+m_WeaponPitchBase.forward * targetLongtudeDirection.magnitude, new Color ( 0.5f,1,0.5f ), DebugLineType.Turret );
				VelleZo.DrawLine ( m_WeaponPitch.position, m_WeaponPitch.position+m_WeaponPitch.forward * targetLongtudeDirection.magnitude, Color.white, DebugLineType.Turret );
				
				VelleZo.DrawLine ( m_WeaponPitch.position, m_WeaponPitch.position+dirToTarget , Color.cyan, DebugLineType.Turret);
				VelleZo.DrawLine ( m_WeaponPitch.position, m_WeaponPitch.position+targetLongtudeDirection, Color.green, DebugLineType.Turret );		
			}
		}


		return dirToTarget;
	}

		/** Return true if a valid target can be found, and set _targetPos **/
	public bool CalcTargetPos ( out Vector3 _targetPos )
	{
		// Uses the transform's pivot position, unlike GetDirToTarget, which aims at the collider's
		// bounds center when there is one.
		if ( m_TrackingTarget != null )
		{
			_targetPos = m_TrackingTarget.position;
			return true;
		}
		else if ( m_TargetPos != Vector3.zero )
		{
			_targetPos = m_TargetPos;
			return true;
		}
		else
		{
			_targetPos = Vector3.zero;
			return false;
		}
	}

	private Vector3 GetDirToTarget ( Vector3 pos )
	{
		if ( m_TrackingTarget != null )
		{
			Vector3 target_vec = m_TrackingTarget.position - pos;
			if ( m_TrackingTarget.GetComponent<Collider> () != null )
			{
				target_vec = m_TrackingTarget.GetComponent<Collider> ().bounds.center - pos;
			}
			return target_vec;
		}
		else if ( m_TargetPos != Vector3.zero )
		{
			Vector3 target_vec = m_TargetPos - pos;
			return target_vec;
		}
		else
		{
			// With no target, returns a fixed direction at one end of the yaw limit, or the weapon's
			// forward when yaw is disabled. Its length is one, unlike the offsets above.
			if ( m_WeaponYawBase == null )
			{
				return m_Weapon.forward;
			}
			if ( m_IdleLeft )
			{
				return Quaternion.AngleAxis ( m_MaxYaw, m_WeaponYawBase.up ) * m_WeaponYawBase.forward;
			}
			else
			{
				return Quaternion.AngleAxis ( -m_MaxYaw, m_WeaponYawBase.up ) * m_WeaponYawBase.forward;
			}
		}
	}

	internal void LockTarget ()
	{
		if ( m_TrackingTarget != null )
		{
			// Freezes the target's current position as the fixed point and drops the transform, so
			// aim stays where the target was.
			m_TargetPos = m_TrackingTarget.position;
			m_TrackingTarget = null;
		}
	}
}
