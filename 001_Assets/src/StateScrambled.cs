/*
 * Drives an AI that has been scrambled. The constructor moves the entity into the Scrambled group
 * and keeps its real group. On the server, the state then alternates short random flee moves with
 * shooting at any visible non-player entity, until a fixed deadline kills the entity. Update ends
 * the state as soon as the entity leaves the Scrambled group. Pure clients only keep the state
 * alive and leave Logic to the server. m_Timer paces the flee/shoot cycle, while m_TimeToGib and
 * m_TargetAboutToDie drive the stun warning and the final forced kill.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateScrambled : State, ICallback
{
    /// <summary>
    /// Seconds until the next flee/shoot decision. It starts at 0, so the first Logic call flees at
    /// once.
    /// </summary>
    float m_Timer;
    bool m_IsFleeing;
    bool m_TargetAboutToDie = false;

    /// <summary>
    /// Holds 25 seconds until the constructor adds Time.time; after that it is the absolute time of
    /// the forced kill.
    /// </summary>
    private float m_TimeToGib = 25.0f;

    public StateScrambled(Transform _owner) : base(_owner, true, 0.0f)
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateScrambled(m_NID);
            m_Networked = true;
        }
        m_TimeToGib += Time.time;
        m_Layer = StateLayer.UPPERBODY;
        m_AIEntity.GetWeaponOut(true);

        m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1.0f, 0.5f, 0.0f);

        m_AIEntity.m_UID.m_IsScrambled = true;
        // The current group is saved as m_GroupLooksLike before it is overwritten with Scrambled.
        m_AIEntity.m_UID.m_GroupLooksLike = m_AIEntity.m_UID.m_Group;
        m_AIEntity.m_UID.SetGroup(GroupID.Scrambled);
    }

    public override void OnReplaced(State _state) { }

    public override void OnPush()
    {
        if (m_AIEntity.m_Modifiers != null)
        {
            // The accuracy modifier is keyed by the entity's own ID, so DoPop can remove exactly
            // this one with the same ID.
            m_AIEntity.m_Modifiers.AddModifier(ModifierType.AccuracyModifier, 0.65f, 0.0f, m_AIEntity.m_UID.GetID(), ModifierType.NONE);
        }

        if (m_AIEntity.GetWeapon() == null)
        {
            m_AIEntity.GetWeaponOut(true);
        }
    }

	protected override void DoPop(){
        if (m_AIEntity.m_Modifiers != null)
        {
            m_AIEntity.m_Modifiers.RemoveModifier(ModifierType.AccuracyModifier, m_AIEntity.m_UID.GetID());
        }
        m_AIEntity.SetAnimValue(AIEntity.m_APStunned, false);
        m_AIEntity.m_UID.m_IsScrambled = false;
	}

    public override bool OnResume(State _state) { return true; }

    public override void OnChildComplete(State _state) { }

    void FindEnemies()
    {
        if (m_AIEntity.GetWeapon() == null)
        {
            m_AIEntity.GetWeaponOut(true);
        }

        if (m_AIEntity.GetWeapon() == null)
        {
            return;
        }

        float range = m_AIEntity.GetWeapon().Get_range( );
        if (m_AIEntity.GetWeapon() != null)
        {
            // Takes the first enemy in list order that is within weapon range and in line of
            // sight. Any running flee child is popped, a Shoot child takes its place, and the next
            // decision is 5 seconds away.
            List<UID> enemies = AIWorld.Get().FindMask((int)GroupIDMulti.NonPlayerEnts, m_Owner.position, range);
            for (int i = 0; i < enemies.Count; i++)
            {
                if (enemies[i] == null)
                {
                    VelleZo.LogErrorSQL(" null uid in StateSCramble Find Enemy");
                } else 
                {
                    if (m_AIEntity.HasLOS(enemies[i].transform, range, 1.2566371f, true, false, true, true))
                    {
                        if (m_IsFleeing)
                        {
                            PopChildren();
                        }
                        m_IsFleeing = false;
                        AddChild(new Shoot(m_Owner, enemies[i].transform, m_AIEntity.GetWeapon(), true), true);
                        m_Timer = 5.0f;
                        return;
                    }
                }
            }
        }


        // No visible enemy was found, so whatever child is running is dropped.
        PopChildren();
    }

	public override bool Update()
	{
        // Ends the state once something has moved the entity out of the Scrambled group.
        if (m_AIEntity.m_Group != GroupID.Scrambled)
        {
            return false;
        }

        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }

        Logic();
		return true;
	}

    public void Callback()
    {
    }

    public void Logic()
    {
        if (!m_TargetAboutToDie)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0.0f)
            {
                // wasFleeing is read before FindEnemies can clear m_IsFleeing. So after a flee the
                // entity looks for a target and then still has a 15% chance to flee again, which
                // resets the timer to 2.5 seconds.
                bool wasFleeing = m_IsFleeing;
                if (wasFleeing)
                {
                    FindEnemies();
                }

                if (!wasFleeing || Random.value < 0.15f)
                {
                    m_IsFleeing = true;

                    // The flee goal is a random point up to one unit away on X and Z from the
                    // current position.
                    AddChild(new StateFlee(m_Owner, m_AIEntity.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range(-1.0f, 1.0f)), 50.0f, 30.0f), true);
                    m_Timer = 2.5f;
                }
            }
        }

        // Four seconds before the kill, the stun animation starts, children are popped and the
        // flee/shoot cycle above stops for good. Example: created at Time.time 10 gives
        // m_TimeToGib 35, the stun at 31 and the kill at 35.
        if (!m_TargetAboutToDie && m_TimeToGib - 4.0f <= Time.time )
        {
            m_TargetAboutToDie = true;
            m_AIEntity.SetAnimValue(AIEntity.m_APStunned, true);
            m_AIEntity.SetAnimTrigger(AIEntity.m_APStunnedTrigger);
            PopChildren();
        }

        // This check has no latch, so ForceKill is called on every Logic call from the deadline on
        // while the state remains.
        if (m_TimeToGib <= Time.time )
        {
            m_AIEntity.GetComponent<Health>().ForceKill(true);
        }
    }

    public bool IsDestroyed()
    {
        if (this == null)
            return true;

        return false;
    }

}
