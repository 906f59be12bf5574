/*
 * Runs a flying AI entity that moves through StateLocomotionFlyingDrone instead of ground
 * locomotion, and turns the base class's animation, gore, suppression and aim hooks into no-ops.
 * Each frame, Update first sets a looping engine cue from the locomotion speed, then runs the base
 * update, then lets the locomotion rotate the body toward m_FaceDirectionComponent. Teleport warps
 * the locomotion to a ground point and then places the transform m_CurrentAltitude above it.
 * Flinch and Knockback push the Rigidbody with impulses. Knockback also tells AI listeners and the
 * AI world that a knockback happened.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FlyingDroneAI : AIEntity
{
    /// <summary>
    /// Handle to the looping engine sound. The code checks Active before stopping it or retrying
    /// playback, because a failed or finished play leaves it inactive.
    /// </summary>
    SECTR_AudioCueInstance  m_CueInstance;
    public SECTR_AudioCue   m_Cue;
    float                   m_Speed;
    float                   m_Volume;
    float                   m_Pitch;
    /// <summary>
    /// Counts down before the next playback attempt. It starts at 0, so the first frame with speed
    /// above zero goes negative at once and starts the cue right away.
    /// </summary>
    float                   m_RetryReplayAudioTimer;

    public float m_MaxForce = 3f;
    public float m_ForceMult = 10f;
    public float m_ForceMultVert = 10f;
    public float m_FlySpeed = 5.0f;
    public float m_Drag = .5f;
    public float m_DragLateral = .05f;
    public float m_LookAhead = 2.0f;

    public float m_RotY = 10.0f;
    public float m_RotX = 10.0f;
    public float m_RotZ = 10.0f;

    public float m_BreakFactor = 5f;
    public float m_TiltFactor = 1f;
    public float m_DistToBeHeli = 3f;
    [Tooltip ("we limit the tilt based on how near we are to the destination, whats the nearest we can pretend to be (default treat anything les than half meter as half meter")]
    public float m_TiltMin = .5f;

    public bool m_LockedToParent;

    float m_LastTimeKnockedBack;


    public void Awake()
    {
        // Set before base.Awake runs, so the flag is already in place while base initialization
        // executes.
        m_IAmAGiantMech = true;
        base.Awake();
    }

	public override bool IsHuman()
	{
		return false;
	}

    public void Death(float val)
    {
        base.Death(val);

    }

    void OnDestroy()
    {
        if (m_CueInstance.Active)
        {
            m_CueInstance.Stop(true);
        }
        // If the entity is destroyed without DidCleanup having been flagged, DeSpawn is forced
        // here so the cleanup still happens.
        if ((m_Flags & EntityFlags.DidCleanup) == 0)
        {
            Debug.Log("AIEntity destroyed without calling despawn " + name + " force cleanup");
            DeSpawn(true, true);
        }
    }

    protected override INavAgent CreateLocomotion()
    {
        return new StateLocomotionFlyingDrone(this);
    }

    public override void Teleport(Vector3 _pos, bool _clearStack = false, bool _networked = true)
    {
        // The locomotion is warped to the given point, and only the transform is raised by the
        // current altitude. For example, with _pos.y of 2 and an altitude of 3, the locomotion
        // sits at y 2 and the drone at y 5.
        m_Locomotion.Warp(_pos);

        _pos.y += ((StateLocomotionFlyingDrone)m_Locomotion).m_CurrentAltitude;

        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" Teleport to " + _pos, 0);
        }

        transform.position = _pos;
        // Movement is stopped and the AI world position is refreshed before the Teleported event
        // goes out, so listeners see the new position.
        m_Locomotion.Stop();
        UpdateAIWorldPosition();

        CallBackAIEvents(AIEventNotification.Teleported);

        if (_clearStack)
        {
            StartCoroutine(DelayClearStack());
        }
    }

	public override void Flinch()
	{
        // Each impulse component is Random.value * 2 - 1, which lies between -1 and 1. This gives
        // a random jolt with no fixed direction.
        GetComponent<Rigidbody>().AddForce(new Vector3(Random.value * 2 - 1, Random.value * 2 - 1, Random.value * 2 - 1), ForceMode.Impulse);
	}

    public override void Knockback(Vector3 knockback, float downTime = 4f)
    {
        // timeSinceLevelLoad stays the same within a frame, so only the first knockback in a frame
        // fires events and applies force. That impulse is the knockback vector scaled by 7.
        if (m_LastTimeKnockedBack != Time.timeSinceLevelLoad)
        {
            m_LastTimeKnockedBack = Time.timeSinceLevelLoad;

            CallBackAIEvents(AIEventNotification.KnockedBack);
            AIWorld.Get().AddMessage(Message.CreateMessageTo(EventMessageType.KNOCKEDBACK, transform, transform.position, this, 0f, 2.1f));

            GetComponent<Rigidbody>().AddForce(knockback * 7, ForceMode.Impulse);
        }
    }

    public override void UpdateSpeedAdjust()
    {
    }

    protected override void Start()
    {
        base.Start();

        // Lets this drone arrest and restrict its animations, removes reloading, and clears
        // CanNotBeArrested.
        m_AIAbilities |= AIAbilities.CanArrest;
        m_AIAbilities |= AIAbilities.RestrictedAnims;
        m_AIAbilities &= ~AIAbilities.Reload;
        m_AIAbilities &= ~AIAbilities.CanNotBeArrested;

        m_EditorFlags |= EntityEditorFlags.NoCoverSupport;
        m_EditorFlags |= EntityEditorFlags.NoReload;

        // A very large bravery value.
        m_Stats.m_Bravery = 9999.0f;

        m_EyeOffsetHeightFromFloor = 0f;
        m_EyeOffsetHeightFromFloorForShoot = 0f;

        // The drone flies, so zipline nav layers are taken out of its walkable set.
        m_Locomotion.RemoveWalkableLayer(NavMeshLayers.ZipLine);
        m_Locomotion.RemoveWalkableLayer(NavMeshLayers.ZipLineElectrified);
    }

    public override void GenSingleGore()
    {
    }

    public override void GenGore()
    {
    }

    public override void BecomeSuppressed(float _minTime)
    {
    }


    public void Init()
    { 
    }

    public override void SetRootMotion(bool _enable, bool _network = false)
    {
    }

    public override void WeaponShotFired()
    {
        CallBackAIEvents(AIEventNotification.FiredWeapon);
    }

    public override void UpdateAimForTarget(Vector3 _pos, float _timeMult)
    {
    }


    public override void CrossFadeTo(string _to, float _duration)
    {
    }

    public override void SetAnimValueInt(HashString nameHash, int _thisTurn, bool _network)
    {
    }

    public override void SetAnimValueFloat(HashString nameHash, float _thisTurn, bool _sendNetwork = false)
    {
        // Only the direction and speed parameters reach the Animator; any other hash is ignored,
        // and _sendNetwork is not used.
        if (nameHash == m_APDirection
        || nameHash == m_APSpeed)
        {
            if (m_Animator != null)
            {
                m_Animator.SetFloat(nameHash, _thisTurn);
            }

            // In debug mode the value is read back after setting it, and a log line is written
            // when the Animator holds a different value.
            if (DebugOptions.ms_DebugEnabled
            &&  m_Animator != null)
            {
                if (m_Animator.GetFloat(nameHash) != _thisTurn)
                {
                    Log(name + " Set anim value float" + nameHash + " " + _thisTurn, 1);
                }
            }
        }
    }

    public override void SetAnimValue(HashString nameHash, bool _thisTurn, bool _sendNetwork = false)
    {
    }

    public override void SetAnimTrigger(HashString nameHash, bool _sendNet = false)
    {
    }

    protected override void BecomeInvisible()
    {
    }

    protected override void BecomeVisible()
    {
    }


    /// <summary>
    /// Volume moves toward 1 while moving and toward 0 while still, at 1 per second. The pitch
    /// chases the speed at no more than m_VehiclePitchBlendSpeed per second and is clamped to the
    /// range 0 to speed. For example, with speed 4, pitch 0, blend speed 2 and a 0.5 s frame, the
    /// difference is clamped to 2 and scaled to 1. With a multiplier of 0.1, the cue pitch becomes
    /// 1.1.
    /// </summary>
    void UpdateAudio()
    {
        m_Speed = m_Locomotion.GetVelocity().magnitude;

        // With no cue assigned, the speed is still recorded, but volume and pitch are left
        // untouched.
        if (m_Cue == null)
        {
            return;
        }

        if (m_Speed > 0f)
        {
            m_Volume += Time.deltaTime;
            if (m_Volume > 1f)
            {
                m_Volume = 1f;
            }

            if (!m_CueInstance.Active)
            {
                m_RetryReplayAudioTimer -= Time.deltaTime;
                if (m_RetryReplayAudioTimer < 0f)
                {
                    m_CueInstance = SECTR_AudioSystem.Play(m_Cue, transform, Vector3.zero, true);
                    // A failed play waits a random 1 to 2 seconds before the next attempt.
                    m_RetryReplayAudioTimer = 1f + Random.value;
                }
            }

            if (m_CueInstance.Active)
            {
                float _diff = m_Speed - m_Pitch;
                float _speed = AudioManager.Get().m_VehiclePitchBlendSpeed;
                if (_diff < -_speed)
                {
                    _diff = -_speed;
                }

                if (_diff > _speed)
                {
                    _diff = _speed;
                }

                _diff *= Time.deltaTime;
                m_Pitch += _diff;

                m_Pitch = Mathf.Clamp(m_Pitch, 0f, m_Speed);

                m_CueInstance.Pitch = 1f + (m_Pitch * AudioManager.Get().m_VehicleSpeedToPitchMult);
            }
        }
        else
        {
            m_Volume -= Time.deltaTime;
            if (m_Volume < 0f)
            {
                m_Volume = 0f;
            }
        }

        // Volume is written every frame, including while the fade-out is reaching 0.
        m_CueInstance.Volume = m_Volume;
    }

    public override float GetPhysicsCapsuleHeight()
    {
        return .1f;
    }

    public override void OnDisable()
    {
        // Stopped with false here, whereas OnDestroy passes true.
        m_CueInstance.Stop(false);
    }

    public void Update()
    {
        // Audio reads the locomotion velocity before the base update, and rotation is applied
        // after it.
        UpdateAudio();

        base.Update();

        ((StateLocomotionFlyingDrone)m_Locomotion).UpdateRotation(m_FaceDirectionComponent);
    }

    public override bool CanUseLowVent()
    {
        return true;
    }


    public override bool CanUseHighVent()
    {
        return true;
    }

}
