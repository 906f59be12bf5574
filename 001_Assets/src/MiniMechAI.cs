/*
 * Drives a small mech enemy built on AIEntity and keeps it to a narrow set of behaviours. Most hit
 * reactions, gore, aiming and visibility hooks are empty, and only a few animator parameters reach
 * the animator. Each Update first runs a looping movement sound whose volume and pitch follow
 * m_CurrentSpeed, and then runs the base update. Attacks go only to targets whose IsHuman returns
 * true. The attack state is explosive when an ExplodeOnDeath component was found after the
 * wardrobe loaded, and no second attack state is made while one is already on the stack.
 */
using System;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

public class MiniMechAI : AIEntity
{
    SECTR_AudioCueInstance m_CueInstance;
    public SECTR_AudioCue m_Cue;
    float m_Speed = 0;
    float m_Volume = 0;
    float m_Pitch = 0;
    float m_RetryReplayAudioTimer = 0;
    ExplodeOnDeath m_ExplodeOnDeath;
    public SECTR_AudioCue m_MiniMechJump;
    public SECTR_AudioCue m_MiniMechAttack;

    //===========================================================================
    // Messages
    //===========================================================================
    new public void Awake()
    {
        // The flag is set before base.Awake, so it is already in place while the base setup runs.
        m_IAmAMiniMech = true;

        base.Awake();

        // With both zip-line layers taken out of the walkable set, the locomotion will not route
        // this unit along zip lines, whether they are electrified or not.
        m_Locomotion.RemoveWalkableLayer( NavMeshLayers.ZipLine );
        m_Locomotion.RemoveWalkableLayer( NavMeshLayers.ZipLineElectrified );
    }
    public void Death( float val )
    {
        base.Death( val );
    }

    protected override INavAgent CreateLocomotion()
    {
        StateLocomotion sl = new StateLocomotion( this );
        return sl;
    }

    public override void Flinch()
    {
    }
    public override void Knockback( Vector3 knockback, float downTime =4f )
    {
    }

    public override void UpdateSpeedAdjust()
    {}

    public override bool IsHuman() { return false; }

    public override void GenSingleGore()
    {}

    public override void GenGore()
    {}

    public override bool CanShoot()
    {
        return true;
    }

    void Start()
    {
        // The cover flag is set before base.Start so that the base start-up already sees it. The
        // ability changes below run after base.Start, so they win over anything base.Start
        // assigns.
        m_EditorFlags |= EntityEditorFlags.NoCoverSupport;

        base.Start();

        m_AIAbilities |= AIAbilities.CanArrest;
        m_AIAbilities &= ~AIAbilities.CanEMPSelfDestruct;

        m_EyeOffsetHeightFromFloor = 0.5f;
    }

    public override void OnWardrobeLoaded()
    {
        base.OnWardrobeLoaded();
        // The lookup happens once the wardrobe has loaded, and the result stays null when no child
        // has the component. CreateAIMiniMechAttack uses this field to choose between the
        // explosive attack and the plain one.
        m_ExplodeOnDeath = (gameObject.GetComponentInChildren(typeof(ExplodeOnDeath))) as ExplodeOnDeath;
    }

    public override void SetAimForTarget( Vector3 _pos, Weapon _weapon =null, bool _immediate =false )
    {
    }

    public override void WeaponShotFired()
    {
        CallBackAIEvents(AIEventNotification.FiredWeapon);
    }

    public override void SetAnimValueInt( HashString nameHash, int _thisTurn, bool _networking)
    {
    }

    public override void SetAnimValueFloat( HashString nameHash, float _thisTurn, bool _sendNetwork =false )
    {
        // Only the speed parameter reaches the animator. Every other float hash is dropped, and
        // _sendNetwork is ignored.
        if ((m_APSpeed == nameHash))
        {
            if (m_Animator != null)
            {
                m_Animator.SetFloat((int)nameHash, _thisTurn);
            }

            if (DebugOptions.ms_DebugEnabled)
            {
                if (m_Animator.GetFloat((int)nameHash) != _thisTurn)
                {
                    Log(name + " Set anim value float" + nameHash + "" + _thisTurn);
                }
            }
        }
    }

    public override void SetAnimValue( HashString nameHash, bool _thisTurn, bool _sendNetwork =false )
    {
        // Only the charge and stunned bools are applied. The base call is told not to send
        // anything; an RPC goes out here only when the server is active and the caller asked for
        // it.
        if (nameHash == m_APCharge ||
            nameHash == m_APStunned)
        {
            base.SetAnimValue(nameHash, _thisTurn, false);

            if (UnityEngine.Networking.NetworkServer.active)
            {
                if (_sendNetwork)
                {
                    CallRpcSetAnimBool((int)nameHash, _thisTurn);
                }
            }
        }
    }

    public override void SetAnimTrigger( HashString nameHash, bool _sendNet =false )
    {
        // On the server, any trigger is forwarded to clients when _sendNet is set. The local
        // animator, however, fires only jump and knockoff.
        if (isServer)
        {
            if (_sendNet)
            {
                CallRpcSetAnimTrigger((int)nameHash);
            }
        }

        if (nameHash == m_APJump ||
            nameHash == m_APKnockoff)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" set anim trigger " + nameHash + " " + Time.timeSinceLevelLoad + " Stack: " + Utils.GetStackTrace(6));
            }

            if (m_Animator != null)
            {
                m_Animator.SetTrigger((int)nameHash);
            }
        }
    }


    protected override void BecomeInvisible()
    {
    }
    protected override void BecomeVisible()
    {
    }

    private void UpdateAudio()
    {
        m_Speed = m_CurrentSpeed;
        if (m_Cue == null)
        {
            return;
        }

        if (m_Speed > 0.0f)
        {
            // Volume changes by deltaTime, so it reaches full volume one second after movement
            // starts from silence. It falls at the same rate once speed drops to zero.
            m_Volume += Time.deltaTime;
            if (m_Volume > 1.0f)
            {
                m_Volume = 1.0f;
            }

            if (m_CueInstance.Active == false)
            {
                // While the looping cue is not playing, a replay is tried each time this timer
                // runs out. The next wait is set to between 1 and 2 seconds, which spreads the
                // retries out.
                m_RetryReplayAudioTimer -= Time.deltaTime;
                if (m_RetryReplayAudioTimer < 0)
                {
                    m_CueInstance = SECTR_AudioSystem.Play(m_Cue, transform, Vector3.zero, true);
                    m_RetryReplayAudioTimer = 1.0f + Random.value;
                }
            }

            if (m_CueInstance.Active)
            {
                // Pitch follows speed at no more than m_VehiclePitchBlendSpeed per second.
                // Example: speed 4, pitch 0, blend speed 2 and deltaTime 0.5 clamp delta to 2,
                // scale it to 1, and pitch becomes 1.
                float delta = m_Speed - m_Pitch;
                float maxDelta = AudioManager.Get().m_VehiclePitchBlendSpeed;

                if (delta < -maxDelta)
                {
                    delta = -maxDelta;
                }
                if (delta > maxDelta)
                {
                    delta = maxDelta;
                }

                delta *= Time.deltaTime;

                m_Pitch += delta;

                //clamp pitch
                m_Pitch = Mathf.Clamp(m_Pitch, 0, m_Speed);

                // The clamp to the range from 0 to speed makes pitch drop at once when speed falls
                // below it. At zero pitch the cue plays at a factor of 1.
                m_CueInstance.Pitch = 1.0f + m_Pitch * AudioManager.Get().m_VehicleSpeedToPitchMult;
            }
        }
        else
        {
            m_Volume -= Time.deltaTime;
            if (m_Volume < 0.0f)
            {
                m_Volume = 0.0f;
            }
        }

        m_CueInstance.Volume = m_Volume;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        m_CueInstance.Stop(false);
    }

    new public void Update()
    {
        UpdateAudio();
        base.Update();
    }

    private bool IsValidAttackTarget(AIEntity enemy)
    {
        // A unit of this class returns false from IsHuman, so AIAttack never accepts another mini
        // mech as its target.
        return enemy != null && enemy.IsHuman();
    }

    public override bool AIAttack( AIEntity enemy )
    {
        if (IsValidAttackTarget(enemy) == false)
        {
            return false;
        }

        return base.AIAttack(enemy);
    }

    public override State ShootAtTransform( Transform _trans, bool _replace = false )
    {
        // A shoot request becomes an attack attempt instead. When the transform has no AIEntity,
        // GetComponent gives null and AIAttack returns false. No shooting state is ever returned.
        AIAttack(_trans.GetComponent<AIEntity>());
        return null;
    }
    public State CreateAIMiniMechAttack( Transform enemyTransform, out bool allreadyFighting)
    {
        allreadyFighting = false;
        // A new attack state is built only when neither attack state type is on the stack.
        // Otherwise allreadyFighting is set and null is returned, so repeated calls do not stack
        // attacks.
        if( m_Stack.Find(typeof(StateMiniMechAttack), false) == null &&
            m_Stack.Find(typeof(StateMiniMechExplosiveAttack), false) == null)
        {
            if (m_ExplodeOnDeath != null)
            {
                return new StateMiniMechExplosiveAttack(transform, m_Locomotion, enemyTransform, m_ExplodeOnDeath);
            }
            return new StateMiniMechAttack(transform, m_Locomotion, enemyTransform);
        }

        allreadyFighting = true;
        return null;
    }

    public override State CreateAIAttackState( AIEntity enemy, out bool allreadyFighting )
    {
        allreadyFighting = false;
        // Ignored input and a missing enemy both return null with allreadyFighting left false,
        // which separates them from the already-fighting case.
        if( m_IgnoreInput)
            return null;
        if( enemy == null)
            return null;

        return CreateAIMiniMechAttack(enemy.transform, out allreadyFighting);
    }

    public override bool CanUseLowVent()
    {
        return true;
    }
    public override bool CanUseHighVent()
    {
        return false;
    }


    //===========================================================================
    // UNET
    //===========================================================================
    void UNetVersion() { }
    public override bool OnSerialize( UnityEngine.Networking.NetworkWriter writer, bool forceAll )
    {
        bool dirty = false;
        // This class syncs no fields of its own; the dirty flag comes only from the base
        // serializer.
        dirty |= base.OnSerialize( writer, forceAll );

        return dirty;
    }

    public override void OnDeserialize( UnityEngine.Networking.NetworkReader reader, bool initialState )
    {
        base.OnDeserialize( reader, initialState );
    }
}
