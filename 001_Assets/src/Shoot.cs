/*
 * Runs an AI entity's shooting behaviour as a stack state aimed at either a fixed position or a
 * moving transform. On the server, each constructor sends its arguments to clients through an RPC.
 * Both constructors then share Init to resolve the weapon and stop conditions, and may register a
 * SHOOTING squad action. Each frame, Update works through a chain of stop checks, then
 * StartShooting scores the weapon's aim with GetAimAccuracy against start and continue thresholds
 * to begin or halt firing, and finally Update steers aim and facing, sweeping the aim point
 * sideways when suppressing. HandleMessage retargets or stops the state from game events, and
 * DoPop stops the weapon, removes the squad action and restores animation settings.
 */
using UnityEngine;
using UnityEngine.Networking;
public class Shoot : State
{
    /// <summary>
    /// Delay a ValrafenAI with a non-ballistic weapon spends only turning before any later check or
    /// firing; Update counts it down and ACTION_START_PRESHOOT overwrites it with the message
    /// radius.
    /// </summary>
    private float m_PreShootTimer = 0.5f;
    /// <summary>
    /// Bounds and magazine fraction for the periodic hit check in Update; JoyPadShoot also uses the
    /// 0.3 fraction as its stick threshold.
    /// </summary>
    const int m_bulletCountToFireBeforeCheckingIfHittingMIN = 4;
    const int m_bulletCountToFireBeforeCheckingIfHittingMAX = 50;
    const float m_bulletCountToFireBeforeCheckingIfHitting_MagazineMultiplier = 0.3f;
    /// <summary>
    /// When true, Update stops as soon as the owner is dead or unconscious.
    /// </summary>
    public bool m_CheckDead = true;
    /// <summary>
    /// Centre of the suppression sweep; m_TargetPos swings around it while m_SuppressionRadius is
    /// positive.
    /// </summary>
    Vector3 m_PosSuppression;
	Vector3 m_TargetPos;
	Transform m_Target;
	/// <summary>
	/// Seconds spent tracking an unchanged transform target; drives the 0.6 s hit check in Update
	/// and enables the close-range shortcut in GetAimAccuracy after 0.2 s.
	/// </summary>
	float m_Timer;
	// Time spent aiming in this state, for the check on aiming badly for over a second.
	float m_AimTimer;
	Weapon m_Weapon;
    bool m_StopOnDeath;
    /// <summary>
    /// Minimum weapon accuracy; a positive value makes Update stop once weapon.GetAccuracy falls
    /// below it.
    /// </summary>
    float m_StopOnWeaponAccuracy;
    /// <summary>
    /// Remaining time limit, counted down only while the weapon is not charging; zero or less means
    /// no limit.
    /// </summary>
    float m_ExitTimer;
    /// <summary>
    /// If positive, a dead or ignored target can shorten a longer time limit to this value instead
    /// of stopping the state at once.
    /// </summary>
    public float m_ExitOnDeathTimer;
    bool m_AddedSquadAction;
    bool m_Shooting;
    /// <summary>
    /// Bullet count a client applies to its weapon in OnPush; a negative value, the default -1,
    /// leaves the weapon's count alone.
    /// </summary>
    float m_RemainingBullets;
    /// <summary>
    /// When positive, Update stops once firing has begun and the weapon reports no shots remaining;
    /// it is also passed to Start_shooting.
    /// </summary>
    int m_StopOnShotCount;
    /// <summary>
    /// Set when the time limit runs out, so a timeout can be told apart from the other stop
    /// reasons.
    /// </summary>
    public bool m_TimedOut;
    /// <summary>
    /// Weapon bullet index at the last hit check; the bullets fired since then decide when the next
    /// check runs.
    /// </summary>
    int m_BulletsFiredAtStart = 0;
    /// <summary>
    /// Set by DoPop.
    /// </summary>
    public bool m_WasPopped;
    /// <summary>
    /// Set by every retarget; it suspends the range and hit checks in Update until StartShooting
    /// sees good aim while shooting, and enables the barrel sweep for weapons that shoot while
    /// changing target.
    /// </summary>
    bool m_ChangedTarget;
    /// <summary>
    /// Set by WEAPON_EMPTY when the weapon needs reloading; Update then returns false.
    /// </summary>
    public bool m_Reload;
    /// <summary>
    /// Weapon BulletsHit total at the last hit check, so each check counts only new hits.
    /// </summary>
    public int m_LastBulletsHit = 0;
    public int m_LastBulletsMissed = 0;
    /// <summary>
    /// When true, starting to fire on the server adds the entity to Battles.
    /// </summary>
    public bool m_AddToBattle = true;
    /// <summary>
    /// Width of the sideways sweep around m_PosSuppression; a positive value also lowers the aim
    /// thresholds in StartShooting and makes WEAPON_EMPTY be ignored.
    /// </summary>
    float m_SuppressionRadius = 0;
    float m_SuppressionTimer = 0;
    /// <summary>
    /// m_DebugClock throttles the aim log to about once per 0.1 s; Init sets it to 1 so the first
    /// debug frame can log at once.
    /// </summary>
    float m_DebugClock = 0;
    float m_DebugClockTotal = 0;
	//---------------------------------------
	// Public Functions
	//---------------------------------------
	/// <summary>
	/// Make the owner shoot at a position.
	/// </summary>
	public Shoot( Transform _owner, Vector3 _pos, Weapon weapon = null, bool _stopOnDeath = true,float _stopOnWeaponAccuracy = 0f, float _maxTime = 0.0f,int _stopOnShotCount = 0, bool _addSquadAction = true, float _suppressionRadius = 0f, float _remaingBullets = -1)
        : base( _owner, true, 0.0f )
    {        
    
        // Only the server sends the new state to clients, along with the owner position, shoot
        // yaw, current bullets and charge timer, using -1 for both when the entity holds no
        // weapon.
        if ( NetworkServer.active )
        {

            Weapon currWeapon = m_AIEntity.GetWeapon();
            float currBullets = (currWeapon != null) ? currWeapon.Get_current_bullets() : -1;
            float m_ChargeTimer = (currWeapon != null) ? currWeapon.m_ChargeTimer : -1f;

            m_AIEntity.CallRpcIDShootPos( m_NID, _pos, weapon != null ? weapon.GetWeaponType():WeaponType.NONE, _stopOnDeath, _stopOnWeaponAccuracy, _maxTime, _stopOnShotCount, _addSquadAction, _suppressionRadius,m_Owner.position,m_AIEntity.GetShootYaw(),currBullets, m_ChargeTimer);
            m_Networked = true;
        }
        m_RemainingBullets = _remaingBullets;
        // Drawing the weapon here replaces the passed weapon with whatever the entity now holds,
        // so Init works with the drawn weapon rather than the argument.
        if (!m_AIEntity.HasWeaponOut() )
        {
            if (DebugOptions.ms_DebugNetEnabled )
            {
                m_AIEntity.NetLog(m_AIEntity.ToString()+" Shoot, GetWeapon Out ");
            }
               // need to get weapon out to test if we really were shooting
             m_AIEntity.GetWeaponOut(false);
            weapon = m_AIEntity.GetWeapon();
        }
        m_SuppressionRadius = _suppressionRadius;
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" Shoot State created at pos " + _pos);
        }
		Init( weapon, _stopOnDeath, _stopOnWeaponAccuracy,_stopOnShotCount );
        VelleZo.DrawLineP(m_Owner.transform.position + Vector3.up, _pos + Vector3.up, Color.yellow, DebugLineType.Combat, 1f);
		m_TargetPos = _pos;
        // The suppression centre starts at the first aim point, so the sweep in Update swings
        // around it.
        m_PosSuppression = m_TargetPos;
        if (_addSquadAction)
        {
            // Recording this lets DoPop remove only a squad action this state registered.
            m_AddedSquadAction = true;
            SquadManager.Get().AddSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.SHOOTING);
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(m_Owner.name + " added SHOOTING " + GetName());
            }
        }

        // A _maxTime of 0 leaves the state without a time limit, since Update counts down only
        // positive values.
        m_ExitTimer = _maxTime;
 
    }
	//---------------------------------------
	/// <summary>
	/// Make the owner shoot at a transform.
	/// </summary>
	public Shoot( Transform _owner, Transform _target,Weapon weapon = null,bool _stopOnDeath = true, float _stopOnWeaponAccuracy = 0f, float _maxTime = 0.0f, int _stopOnShotCount = 0, bool _addSquadAction = true, float _remainingBullets =-1)
        : base( _owner, true, 0.0f )
    {
        // The target is sent by the network ID of its UID component, so on the server the target
        // must carry one.
        if (NetworkServer.active)
        {
            Weapon currWeapon = m_AIEntity.GetWeapon();
            float currBullets = (currWeapon != null) ? currWeapon.Get_current_bullets() : -1;
            float m_ChargeTimer = (currWeapon != null) ? currWeapon.m_ChargeTimer : -1f;
            m_AIEntity.CallRpcIDShootTransform(m_NID, _target.GetComponent<UID>().GetSNID(), weapon != null ? weapon.GetWeaponType(): WeaponType.NONE, _stopOnDeath, _stopOnWeaponAccuracy, _maxTime, _stopOnShotCount, _addSquadAction, m_Owner.position, m_AIEntity.GetShootYaw(),currBullets,m_ChargeTimer);
            m_Networked = true;
        }
        m_RemainingBullets = _remainingBullets;
        m_Target = _target;
        Init( weapon, _stopOnDeath, _stopOnWeaponAccuracy, _stopOnShotCount);

        // Shooting someone under arrest, or the owner itself, is only logged; the state still goes
        // ahead.
        AIEntity targetAIEntity = _target.GetComponent<AIEntity>();
        if (targetAIEntity != null && targetAIEntity.m_Stack.Find(typeof(StateArrested), false) != null)
        {
            Debug.LogWarning(_owner.name + "shoot someone who is being arrested ", _owner.gameObject);
        }
        if (_target == m_Owner.transform)
        {
            LogError(GetName() + " trying to shoot self");
                }
 
            if (_addSquadAction)
            {
                m_AddedSquadAction = true;
                SquadManager.Get().AddSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.SHOOTING);
                if (DebugOptions.ms_DebugEnabled)
                {
                Log(m_Owner.name + " added SHOOTING2 " + GetName());
            }
            }
        m_ExitTimer = _maxTime;
        // Non-civilians with a nonzero squad ID tell their squad they entered combat against this
        // target.
        if (!(m_AIEntity is CivilianAI) && m_AIEntity.m_SquadID != 0)
        {
            AIWorld.Get().AddMessage(Message.CreateMessageToSquad(EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT, m_Owner, m_Target.transform, m_AIEntity.m_SquadID));
        }
    }

    /// <summary>
    /// True from the frame aiming first passes the start threshold until aiming drops below the
    /// continue threshold or the state is replaced or popped.
    /// </summary>
    public bool IsShooting
    {
        get { return m_Shooting; }
    }

    /// <summary>
    /// Clearing m_Target makes aiming, accuracy and GetTargetPos use the position, and
    /// m_ChangedTarget pauses the range and hit checks until the aim settles.
    /// </summary>
    public void ChangeTargetPos( Vector3 _pos )
	{
		m_Target = null;
        m_ChangedTarget = true;
        m_Weapon.UpdateShootPos(_pos);
        m_TargetPos = _pos;
    }

    /// <summary>
    /// Tells the weapon about the new target; targeting the owner itself is logged but kept.
    /// </summary>
    public void ChangeTarget( Transform newTarget )
    {
        m_Target = newTarget;
        m_ChangedTarget = true;
        m_Weapon.SetTarget(newTarget);
        if (newTarget == m_Owner.transform)
        {
            LogError(GetName() + " trying to shoot self");
        }
    }

    //------------------------------------------
    void StartShooting()
    {
        // Runs every Update after the stop checks and uses two thresholds: firing starts only
        // above the start value and stops only below the continue value. Example with the defaults
        // 0.97 and 0.9: a score of 0.93 keeps an ongoing burst going but does not start a new one.
        if ( m_AIEntity.GetWeapon() != null )
        {
            //begin shooting is the aim right
            Vector3 dir, pos;
            string debugOutput;
            float res = GetAimAccuracy(out dir,out pos,DebugOptions.ms_DebugEnabled,out debugOutput);
            float startAccuracy = 0.97f;
       
			float continueAccuracy = 0.9f;
            // Suppression lowers both thresholds; the sweep in Update keeps moving the aim point.
            if (m_SuppressionRadius > 0)
            {
                startAccuracy = 0.9f;
             
                continueAccuracy = 0.8f;
            }
            if (DebugOptions.ms_DebugEnabled)
            {
                SetDebugText(GetName() + " aim accuracy " + res + " shooting " + m_Shooting );
                m_DebugClock += Time.deltaTime;
                m_DebugClockTotal += Time.deltaTime;
                if (m_DebugClock > 0.1f && !m_Shooting)
                {
                    m_DebugClock = 0.0f;
                    Log(GetName() + " aim accuracy " + res + " shooting " + m_Shooting + " m_DebugClock " + m_DebugClockTotal);
                }
            }

            // GiantMechAI and ValrafenAI override the thresholds set above, including the
            // suppression ones.
            if (m_AIEntity is GiantMechAI || m_AIEntity is ValrafenAI)
               {
                if (m_AIEntity is ValrafenAI)
                {
                    startAccuracy = 0.6f;
                    continueAccuracy = 0.5f;
                }
                 else
                {
                    startAccuracy = 0.9f;

                    continueAccuracy = 0.8f;
                }
               }
              


            // Once a retarget is aimed at well while already firing, the changed-target phase ends
            // and the range and hit checks in Update resume.
            if (res > startAccuracy && m_ChangedTarget && m_Shooting)
            {
                m_ChangedTarget = false;
                // The sweep below moved the weapon off the target while changing; aim it back.
                if (m_Weapon.m_ShootWhileChangeTarget)
                {
                    if (m_Target != null)
                        m_Weapon.SetTargetInternal(m_Target);
                    else
                        m_Weapon.UpdateShootPos(m_TargetPos);
                }
            }
            // Only the server starts the weapon and adds the entity to Battles; a client only sets
            // m_Shooting.
            if (res > startAccuracy && !m_Shooting )
            {
                m_ChangedTarget = false;

                m_Shooting = true;
                if ( NetworkServer.active )
                {
                    if (m_Target == null)
                    {
                        m_Weapon.Start_shooting(m_TargetPos, m_StopOnShotCount ); // begin shooting next frame, the aiming works for sure now..
                    }
                    else
                    {
                        m_Weapon.Start_shooting(m_Target, m_StopOnShotCount  ); // begin shooting next frame, the aiming works for sure now..
                    }
                    if (m_AddToBattle)
                    {
                        Battles.Get().Add(m_AIEntity);
                    }
                }
            }
            else
            
                if (m_Weapon.m_ShootWhileChangeTarget && m_ChangedTarget)
                {
                m_Weapon.UpdateShootPos(pos + dir * (m_Weapon.Get_range() - 3.0f));
                if (DebugOptions.ms_DebugEnabled)
                {
                    SetDebugText("Continue shooting on change target ");
                }
            }
               
             else
            if (res < continueAccuracy && m_Shooting && !m_Weapon.IsCharging())
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    SetDebugText(" aiming failed " + res + " < " + continueAccuracy + " : m_Shooting= " + m_Shooting + " m_weapon.IsCharging() " + m_Weapon.IsCharging() );
                }
                m_Shooting = false;
                if ( NetworkServer.active )
                {
                    m_Weapon.StopShooting( ); // begin a stopping process
                }
            }
            // After more than a second of aiming in this state, an aim worse than 60 degrees (dot
            // below 0.5) makes entities with a PerfectShot modifier force firing anyway. All
            // others get a tiny exit time, so the next Update times out.
            m_AimTimer += Time.deltaTime;
            if (res < 0.5 && m_AimTimer > 1.0f)
            {
                // The PerfectShot path repeats the start logic above without the accuracy check,
                // even if firing is already on.
                if (m_AIEntity.m_Modifiers.GetModifierAdditive(ModifierType.PerfectShot) > 0)
                {
                    m_ChangedTarget = false;

                    m_Shooting = true;
                    if (NetworkServer.active)
                    {
                        if (m_Target == null)
                        {
                            m_Weapon.Start_shooting(m_TargetPos, m_StopOnShotCount); // begin shooting next frame, the aiming works for sure now..
                        }
                        else
                        {
                            m_Weapon.Start_shooting(m_Target, m_StopOnShotCount); // begin shooting next frame, the aiming works for sure now..
                        }
                        if (m_AddToBattle)
                        {
                            Battles.Get().Add(m_AIEntity);
                        }
                    }

                }
                else
                {


                    m_ExitTimer = 0.01f;
                }
            }

        }
    }
    /// <summary>
    /// Scores how well the weapon points at the target as the dot product of the barrel direction
    /// and the normalized muzzle-to-target vector. It returns 0 without a weapon and fills dir and
    /// pos for the retarget sweep and debug output.
    /// </summary>
    float GetAimAccuracy(out Vector3 dir, out Vector3 pos, bool debug, out string _output)
    {
        _output = string.Empty;
        Weapon weapon = m_Weapon;
        if (weapon == null)
        {
            dir = m_AIEntity.transform.forward;
            pos = m_AIEntity.transform.position + Vector3.up;
            if (debug)
            {
                _output = " weapon is null";
            }
            return 0.0f;
        }
        dir = weapon.GetWeaponDirection();
        pos = weapon.GetWeaponPosition();

        if (debug)
        {
            _output += " weapon: " + weapon.m_Physical ;
            VelleZo.DrawLine(pos, pos + dir * 20.0f, Color.red, DebugLineType.GunAim);
            VelleZo.DrawSphere(pos, 0.3f, Color.red, DebugLineType.GunAim);
        }
        Vector3 targetDir;
        // targetDir holds the target position first and becomes the muzzle-to-target vector after
        // the subtraction below.
        if (m_Target == null)
        {
            if (debug)
            {
                _output += " m_Target is null use pos" + m_TargetPos;
            }
            targetDir = m_TargetPos;
        }
        else
        {
            targetDir = AIEntity.GetTargetPos(m_Target.transform);
            if (debug)
            {
                _output += " m_Target is valid shoot at " + targetDir;
            }
        }
        Vector3 debugTarget = targetDir;
        targetDir -= pos;

        // After 0.2 s of tracking, a target within about 1.41 units horizontally (squared distance
        // under 2) counts as perfectly aimed, whatever the height difference. m_Timer advances
        // only while an unchanged transform target is tracked.
        if (m_Timer > 0.2f)
        {// target people in range
           
            float distsq = targetDir.x * targetDir.x + targetDir.z * targetDir.z;
            if (distsq < 4.0f*0.5f)
            {
                return 1.0f;
            }

        }

        targetDir.Normalize();
        float dot = Vector3.Dot(targetDir, dir);
        if (debug)
        {
            _output += "\n targetDir " + targetDir + " dir" + dir + " dot " + dot;
            VelleZo.DrawLine(debugTarget, debugTarget + targetDir * 6.0f, Color.blue, DebugLineType.GunAim);
            VelleZo.DrawSphere(debugTarget, 0.3f, Color.blue, DebugLineType.GunAim);
        }
        return dot;
    }
    /// <summary>
    /// Joypad agents keep firing only while the right stick is pushed past 0.3 or Fire1 is past
    /// half.
    /// </summary>
    bool JoyPadShoot()
	{
		float h2 = Input.GetAxis ("Horizontal2");
		float v2 = Input.GetAxis ("Vertical2");
		
        Vector3 target = new Vector3 (h2, 0, v2);
		
		if (target.magnitude > m_bulletCountToFireBeforeCheckingIfHitting_MagazineMultiplier)
		{
			return true;
		}

        float f = Input.GetAxis ("Fire1");
        if ( f > 0.5f)
		{
			return true;
		}
		return false;
	}
    //---------------------------------------
    // State functions
    //---------------------------------------
    public override bool Update()
	{

        // Stop checks come first, and each false return is logged as a stop reason. Order matters:
        // the Valrafen pre-shoot wait returns true before the shot-count, death and timeout checks
        // run, and StartShooting only runs once every check has passed.
        if( m_AIEntity is AgentAI && (m_AIEntity as AgentAI).m_Joypad && !JoyPadShoot() )
        {
            if (DebugOptions.ms_DebugNetEnabled)
            {
                m_AIEntity.NetLog(m_AIEntity.ToString() + " shoot ret false joypad");
            }
            return false;
        }
        // A suppressed owner stops shooting before any other check.
        if (m_AIEntity.IsSuppressed())
        {
            if (DebugOptions.ms_DebugNetEnabled)
            {
                m_AIEntity.NetLog(m_AIEntity.ToString() + " shoot ret false is supressed");
            }
            return false;
		}

        if (m_AIEntity.GetWeapon() == null)
        {
            if ( DebugOptions.ms_DebugNetEnabled )
            {
                m_AIEntity.NetLog(m_AIEntity.ToString() + " shoot ret false no weapon");
            }
            return false;

        }
        if (m_Reload)
        {
            if (DebugOptions.ms_DebugNetEnabled)
            {
                m_AIEntity.NetLog(m_AIEntity.ToString() + " shoot ret false because m_reload");
            }
            return false;
        }
        // ValrafenAI turns tightly toward the target every frame; with a non-ballistic weapon it
        // spends m_PreShootTimer, 0.5 s by default, only turning.
        if (m_AIEntity is ValrafenAI)
        {
            if (m_Target != null)
            {
                m_AIEntity.SetForceFacePosWithin(m_Target.transform.position, 0.01f);
            }
                else
            {
                m_AIEntity.SetForceFacePosWithin(m_TargetPos, 0.01f);
            }

            if (!m_Weapon.IsBalistic() && m_PreShootTimer > 0f)
            {
                m_PreShootTimer -= Time.deltaTime;
                return true;
            }

        }
        // Checked only after firing began, so a shot-count order never ends before its first
        // burst.
        if ( m_Shooting && m_StopOnShotCount > 0 && m_Weapon.GetShotCountRemaining() <= 0 )
		{
            if (DebugOptions.ms_DebugNetEnabled)
            {
                m_AIEntity.NetLog(m_Owner.name + "StopShooting m_StopOnShotCount>0 " + m_StopOnShotCount + "  and GetShotCountRemaining<=0 " + m_Weapon.GetShotCountRemaining());
            }
            return false;
		}

        if (m_CheckDead)
        {
            if (m_AIEntity.m_Dead || !m_AIEntity.m_Concious)
            {
                if (DebugOptions.ms_DebugNetEnabled)
                {
                    m_AIEntity.NetLog(m_Owner.name + "StopShooting i am dead ");
                }
                return false;
            }
        }
         // The time limit freezes while the weapon charges, so a charging shot can finish past the
         // limit.
         if ( m_ExitTimer > 0.0f && !m_Weapon.IsCharging())
        {
            m_ExitTimer -= Time.deltaTime;

            if ( m_ExitTimer <= 0.0f )
            {
                m_TimedOut = true;
                if (DebugOptions.ms_DebugNetEnabled)
                {
                    m_AIEntity.NetLog(m_Owner.name + "StopShooting exittime <0 ");
                }
                return false;
            }
        }
      
		
		// Range and hit checks apply only to an unchanged transform target; position targets and
		// pending retargets skip them.
		if ( m_Target && ! m_ChangedTarget ) 
		{
			m_Timer += Time.deltaTime;
			float range = m_Weapon.Get_range();
			Vector3 distVector = m_Target.position - m_Owner.position;
            // Reaching or passing weapon range stops the state at once.
            if (range <= distVector.magnitude)
            {
                if (DebugOptions.ms_DebugNetEnabled)
                {
                    m_AIEntity.NetLog(m_Owner.name + "StopShooting range  " + range + " < " + distVector.magnitude);
                }
                return false;
            }
            if ( m_Timer > 0.6f && !m_AIEntity.m_IsControllable ) //player shoots with left are meaning the limit never gets detected. shooting only resumes after player moves leftarm.mouse
            {
                int bulletsToFire = GetBulletCountToFireBeforeCheckingIfHitting();
                m_Timer = 0.0f;

                // Skipped while charging. Otherwise it checks hits once more bullets than the
                // threshold have been fired since the last check, or when the bullet index fell
                // below the baseline. Example: baseline 10, threshold 9, index 20 gives 10 fired,
                // so the baseline moves to 20 and the hits are compared.
                if ( !m_Weapon.IsCharging( ) )
                {
                    //bullets has been fired for the worth of a magazine
                    if ((m_Weapon.m_BulletIndex - m_BulletsFiredAtStart) > bulletsToFire || m_Weapon.m_BulletIndex < m_BulletsFiredAtStart)
                    {
                        m_BulletsFiredAtStart = m_Weapon.m_BulletIndex;

                        // New hits are the change in the weapon's running total since the last
                        // check; zero new hits ends the state.
                        int hitSinceLastCheck = m_Weapon.BulletsHit - m_LastBulletsHit;
                        m_LastBulletsHit = m_Weapon.BulletsHit;

                        if (hitSinceLastCheck == 0 )
                        {
                            if (DebugOptions.ms_DebugNetEnabled)
                            {
                                m_AIEntity.NetLog(m_Owner.name + "StopShooting no bullets are hitting ");
                            }
                            return false;
                        }
                    }
                }
            }
        }
        StartShooting();

		// A target that must be ignored, or is unconscious while m_StopOnDeath holds, ends the
		// state. The exception is a positive m_ExitOnDeathTimer below the remaining time limit,
		// which only shortens that limit.
		if ( m_Target != null )
		{
			Health health = m_Target.GetComponent<Health>();
			UID uid = m_Target.GetComponent<UID>();
			AIEntity ai = null;
			// The AIEntity ignore flag is read only when the target also has a UID.
			if (uid != null)
			{
				ai = m_Target.GetComponent<AIEntity>();
			}
			if ( (ai != null && ai.m_IgnoreMe) || (uid != null && uid.m_IgnoreMe) || (m_StopOnDeath && health != null && !health.is_concious) )
			{
				if (m_ExitOnDeathTimer > 0 && m_ExitTimer > m_ExitOnDeathTimer)
				{
					m_ExitTimer = m_ExitOnDeathTimer;
				}
				else
				{
					m_AIEntity.ClearAim();
                    if (DebugOptions.ms_DebugNetEnabled)
                    {
                        m_AIEntity.NetLog(m_Owner.name + "StopShooting target dead or must be ignored ");
                    }
                    return false;
				}

			}
		}
        // An accuracy floor of 0 disables this check.
        if ( m_StopOnWeaponAccuracy > 0.0f )
        {
            Weapon weapon = m_Weapon;
            if ( weapon != null )
            {
                float accuracy = weapon.GetAccuracy();

                if ( accuracy < m_StopOnWeaponAccuracy )
                {
                    if (DebugOptions.ms_DebugNetEnabled)
                    {
                        m_AIEntity.NetLog(m_Owner.name + "StopShooting accuracy too low " + accuracy + " < " + m_StopOnWeaponAccuracy );
                    }
                    return false;
                }
            }
        }
        if ( m_Target != null )
        {
            m_AIEntity.SetAimForTarget(AIEntity.GetTargetPos(m_Target.transform), m_Weapon, false);
            float angle = m_AIEntity.GetAngleTo(m_Target.transform.position);

            // When the target is more than 0.4 pi radians (72 degrees) off, the entity is also
            // force-turned toward it.
            if (Mathf.Abs(angle) > Mathf.PI *0.4f)
            {
                m_AIEntity.SetForceFacePosWithin(m_Target.transform.position, 0.707f);
            }
        }
        else
        {
            // Suppression sweeps the aim point sideways along the owner's right vector by cos(3t)
            // times half the radius. A radius of 4 swings 2 units either way about every 2.1 s
            // around m_PosSuppression.
            if ( m_SuppressionRadius > 0 )
            {
                
                m_SuppressionTimer += Time.deltaTime;
                Vector3 offset = m_AIEntity.transform.right * Mathf.Cos(m_SuppressionTimer * 3.0f) * m_SuppressionRadius*0.5f;
                m_TargetPos = m_PosSuppression + offset;
                m_Weapon.UpdateShootPos(m_TargetPos);
            }
            m_AIEntity.SetAimForTarget(m_TargetPos, m_Weapon, false);
            float angle = m_AIEntity.GetAngleTo(m_TargetPos);

            if (Mathf.Abs(angle) > Mathf.PI * 0.4f)
            {
                // Joypad agents are not force-turned toward position targets.
                if (!(m_AIEntity is AgentAI) || !(m_AIEntity as AgentAI).m_Joypad )
                {
                    m_AIEntity.SetForceFacePosWithin(m_TargetPos, 0.707f);
                }
            }
		}

        return true;
	}
    public Transform GetTarget()
    {
        return m_Target;
    }
    public void SetPos(Vector3 _pos)
    {
    }
    /// <summary>
    /// Rounds 30% of the magazine and clamps it to 4..50. A 30-round magazine gives 9, 10 rounds
    /// gives 3, raised to 4, and 200 gives 60, lowered to 50.
    /// </summary>
    int GetBulletCountToFireBeforeCheckingIfHitting()
    {
        int bulletCount = Mathf.RoundToInt(m_Weapon.Get_max_bullets() * m_bulletCountToFireBeforeCheckingIfHitting_MagazineMultiplier);
        return Mathf.Clamp(bulletCount, m_bulletCountToFireBeforeCheckingIfHittingMIN, m_bulletCountToFireBeforeCheckingIfHittingMAX);
    }

    /// <summary>
    /// Stun, knockback, pre-shoot, weapon change, a controllable entity being shot and WEAPON_EMPTY
    /// while suppressing return true. STEALTH_ON on the current target and ACTION_SUPPRESSED return
    /// false, and every other case falls through to false.
    /// </summary>
    public override bool HandleMessage( Message _msg )
    {

        switch (_msg.m_Type)
        {
            case EventMessageType.STUNNED:
            case EventMessageType.KNOCKEDBACK:
                ForceStop(false);
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("Stop Shooting because message " + _msg.m_Type );
                }
                return true;
            // A new position order resets the suppression centre and takes its sweep radius from
            // the message, so a radius of 0 ends any sweep.
            case EventMessageType.ACTION_SHOOT_AT_POS:
            case EventMessageType.ACTION_SHOOT_AT_POS_SUPPRESSION:
                m_Target = null;
                m_TargetPos = _msg.m_Pos;
                m_PosSuppression = m_TargetPos;
                m_ChangedTarget = true;
                m_SuppressionRadius = _msg.m_Radius;
                break;
            case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
               
                ChangeTarget(_msg.m_Source);
                break;
            case EventMessageType.ACTION_STOP:
            case EventMessageType.ACTION_STOP_SHOOT:
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("Stop Shooting because message " + _msg.m_Type);
                }
                ForceStop(false);
                break;
            case EventMessageType.WEAPON_CHANGED:
            case EventMessageType.SHUNTED:
            case EventMessageType.IGNORE_THIS_MESSAGE:
            case EventMessageType.INVESTIGATION_REQUIRED:

                break;
            case EventMessageType.BEEN_SHOT:

                if (m_AIEntity.m_IsControllable)
                {
                    return true;
                }
                break;
            // The message radius carries the pre-shoot delay here.
            case EventMessageType.ACTION_START_PRESHOOT:
                m_PreShootTimer = _msg.m_Radius;
                return true;

                
            // Stops only if the message source is the current target.
            case EventMessageType.DRAW_FIRE_STOP:
                if (m_Target == _msg.m_Source)
                {
                    ForceStop(false);
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log("Stop Shooting because message " + _msg.m_Type);
                    }
                }
                break;
            // Retargets to whoever draws fire if their group is an enemy of the owner's; the
            // source needs a UID component.
            case EventMessageType.DRAW_FIRE:
                if (FactionManager.Get().IsEnemy(m_AIEntity.m_Group, _msg.m_Source.GetComponent<UID>().m_Group))
                {
                    ChangeTarget(_msg.m_Source);
                }
                break;

            case EventMessageType.STEALTH_ON:
                if (_msg.m_Source == m_Target)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log("Stop Shooting because message " + _msg.m_Type);
                    }
                    ForceStop(false);
                    return false;
                }
                break;
            // Humans with bravery under 1 stop; braver humans and non-humans keep shooting.
            case EventMessageType.ACTION_SUPPRESSED:
                if ( m_AIEntity.IsHuman() && m_AIEntity.m_Stats.m_Bravery < 1.0f)
                {
                    ForceStop(false);
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log("Stop Shooting because message " + _msg.m_Type);
                    }
                }

                return false;

            // While suppressing, an empty weapon is ignored. Otherwise a weapon needing reload
            // sets m_Reload so the next Update ends the state, and the message is counted as
            // handled when a parent state exists.
            case EventMessageType.WEAPON_EMPTY:
                if (m_SuppressionRadius > 0)
                {
                    return true;
                }
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log ("Reload message");
                }
                if (m_Weapon.NeedsReloading())
                {
                    m_Reload = true;
                    if (m_Parent != null)
                    {
                        _msg.m_Handled++;
                    }
                }
                break;
           
            case EventMessageType.ACTION_CHANGE_WEAPON:
                // we may be shooting and change weapons in this case
                m_Weapon.StopShooting();
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("Stop Shooting because message " + _msg.m_Type);
                }

                ForceStop(false);
                
                return true;
        default:


            break;

        }
        return false;
    }

    public override void RecreateState()
    {
        
    }

    //---------------------------------------
    void Init( Weapon weapon, bool _stopOnDeath, float _stopOnWeaponAccuracy, int _stopOnShotCount)
	{
        // Shared by both constructors after any RPC. It resolves m_Weapon, drawing the weapon from
        // the Weapons component when none is given, and on any failure logs and force-stops before
        // the stop settings are stored.
        m_DebugClock = 1.0f;
        m_Layer		= StateLayer.MOVEMENT;
        m_AIEntity = m_Owner.GetComponent<AIEntity>();
        if(m_AIEntity == null)
        {
            VelleZo.LogErrorSQL(GetName() + " SRC669 NonAIEntity trying to shoot " + Utils.fullname(m_Owner), null);
            ForceStop(false);
            return ;

        }
        if (weapon == null)
        {
            Weapons weapons = m_Owner.GetComponent<Weapons>();
            if (weapons == null)
            {
                VelleZo.LogErrorSQL(GetName()+ " SRC669 Entity without Weapon Component trying to shoot " + Utils.LogId(m_Owner), null);
                m_AIEntity.Log(GetName() + " SRC669 Entity without Weapon Component trying to shoot " + Utils.LogId(m_Owner));
                ForceStop(false);
                return;
            }

            if (DebugOptions.ms_DebugNetEnabled)
            {
                m_AIEntity.NetLog(m_AIEntity.ToString() + " Shoot, GetWeapon Out ");
            }
            m_AIEntity.GetWeaponOut(false );
            m_Weapon = weapons.GetWeapon();
            if (m_Weapon == null)
            {
                VelleZo.LogErrorSQL(GetName() + " SRC669 EntityA without Weapon  trying to shoot  " + Utils.LogId(m_Owner), null);
                m_AIEntity.Log(GetName() + " SRC669 EntityA without Weapon  trying to shoot  " + Utils.LogId(m_Owner));
                ForceStop(false);
                return ;
            }
        }

        else
        {
            m_Weapon = weapon;
            if (DebugOptions.ms_DebugNetEnabled)
            {
                m_AIEntity.NetLog(m_AIEntity.ToString() + " Shoot, weapon is  " + weapon);
            }
            if (m_Weapon == null)
            {
                VelleZo.LogErrorSQL(GetName() + " SRC669 EntityA without Weapon  trying to shoot  " + Utils.fullname(m_Owner), null);
                ForceStop(false);
                return;
            }
        }
        m_StopOnDeath = _stopOnDeath;
        m_StopOnWeaponAccuracy = _stopOnWeaponAccuracy;
        m_StopOnShotCount = _stopOnShotCount;
		// The bullet-index baseline starts here, so the first hit check counts only bullets fired
		// in this state.
		m_BulletsFiredAtStart = m_Weapon.m_BulletIndex; 
    }
	//---------------------------------------
	public override void OnReplaced( State _state )
	{
		// Stops firing if another state replaces this one mid-burst.
		if ( m_Shooting )
		{
			m_Weapon.StopShooting();
			m_Shooting = false;
		}
	}
    //---------------------------------------
    public override void OnPush()
    {
        // AlwaysAnimate keeps the animator updating off screen while shooting; DoPop restores
        // CullUpdateTransforms.
        m_AIEntity.SetAnimCullngMode(AnimatorCullingMode.AlwaysAnimate);
        m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1.0f, 0.25f, 0.0f);
        m_AIEntity.SetAimForTarget(GetTargetPos(), m_Weapon, false);
        if (m_AIEntity.m_Locomotion != null)
        {
            m_AIEntity.m_Locomotion.Stop(true,this);
        }
        m_AIEntity.SetMoveSpeed(0f,false);
        // Only clients apply the stored bullet count, and only when it is zero or more.
        if (!NetworkServer.active && m_RemainingBullets >= 0 && m_Weapon != null)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" Shoot at enemy? " + m_Target + "set  _remainingBullets " + m_RemainingBullets + " was " + m_Weapon.Get_current_bullets());
            }
                m_Weapon.Set_current_bullets(m_RemainingBullets);
        }
        else
        { 
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" Shoot at enemy? " + m_Target + "set  _remainingBullets " + m_RemainingBullets);
            }
        }
    }
    /// <summary>
    /// Current aim point: the transform's target position when a transform is set, otherwise the
    /// stored position.
    /// </summary>
    Vector3 GetTargetPos()
    {
        return (m_Target == null) ? m_TargetPos: AIEntity.GetTargetPos(m_Target.transform);
    }
    //---------------------------------------
    override protected void DoPop()
	{
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" Shoot at popped");
        }

        if ( m_Weapon != null )
		{
			m_Weapon.StopShooting();

        }

        m_Shooting = false;

        // Removes the squad action only if this state added it.
        if ( m_AddedSquadAction )
        {
            SquadManager.Get().RemoveSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.SHOOTING);
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(m_Owner.name + " removed SHOOTING " + GetName());
            }
        }
        m_WasPopped = true;
		m_AIEntity.ClearAim();
		// Only controllable entities fade the combat blend back out here.
		if ( m_AIEntity.m_IsControllable )
		{
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0.0f, 0.25f, 5.0f);
		}
        m_AIEntity.SetAnimCullngMode(AnimatorCullingMode.CullUpdateTransforms);
    }
    /// <summary>
    /// Reapplies the combat blend on resume, as OnPush did.
    /// </summary>
    override public bool OnResume(State _state)
    {
        m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1.0f, 0.25f, 0.0f);

        return true;
    }
    /// <summary>
    /// Calls GetAimAccuracy in debug mode, so it also draws the aim lines and spheres.
    /// </summary>
    override public string ExtraDebugInfo()
    {
        Vector3 dir, pos;
        string output;
        float res = GetAimAccuracy(out dir, out pos, true,out output);
        string str = output + " aim dot " + res + " target " + m_Target + " dir " + dir + " pos " + pos;
        if ( m_Weapon == null )
        {
            str += " null weapon ";
        }
        GunAimIK gunAimIK = m_AIEntity.GetGunAimIK();
        if (gunAimIK != null)
        {
            str += "ik blend: " + gunAimIK.GetBlend() +"iktarget: " + gunAimIK.m_IKTarget + " iktargetPos: " + gunAimIK.m_IKTargetPos;
        }
        return str;
    }
}
