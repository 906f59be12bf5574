/*
 * Electrocutes an entity whose interaction failed: BI_ChanceToFail raises OnBIFail, and if the
 * optional PowerNetwork reports power, Electrocute runs. Electrocute creates a suspicion bubble if
 * a creator component is present. It deals damage and knockback scaled by the entity's
 * electrocution modifier, spawns the FX and, outside silent volumes, broadcasts a loud danger
 * noise. The interaction callbacks themselves do nothing.
 */
using UnityEngine;

[RequireComponent(typeof(BI_ChanceToFail))]
public class BI_Electrocute : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {

    public Transform m_FXTemplate;
    public Transform m_FXSpawnPoint;
    public Transform m_KnockbackDirectionObj;

    public float m_DamageMin = 100f;
    public float m_DamageMax = 200f;
    public float m_Knockback = 4f;
    public bool m_SendLoudNoiseOnfail = true;

    private float m_EMPDamage = 20f;
    private PowerNetwork m_PowerNetwork;

    void Awake()
    {
        // These fallbacks mean Electrocute never dereferences an unassigned transform.
        if (m_KnockbackDirectionObj == null)
        {
            m_KnockbackDirectionObj = transform;
        }

        if (m_FXSpawnPoint == null)
        {
            m_FXSpawnPoint = transform;
        }

        GetComponent<BI_ChanceToFail>().OnBIFail += OnBIFail;

        m_PowerNetwork = GetComponent<PowerNetwork>();
    }

    private bool IsPowered()
    {
        // Without a PowerNetwork component, the object counts as powered.
        return (m_PowerNetwork == null || m_PowerNetwork.IsPowered());
    }

    public void OnBIFail(AIEntity aie, BI_ChanceToFail.IChanceToFail cause) 
    {
        if (IsPowered())
        {
            Electrocute(aie);
        }
    }

    public void SetPowered(int _flags)
    {
    }

    public bool IsInteractable(AIEntity aie)
    {
        return true;
    }

    public void InteractionStart(AIEntity aie)
    {
        
    }

    public void InteractionLogic(AIEntity aie)
    {
    }

    public void InteractionEnd(AIEntity aie) 
    {
        
    }

    public void InteractionCancel(AIEntity aie)
    {
        
    }
    
    private void Electrocute(AIEntity aie)
    {
        // Spawn suspicion bubble
        CreateSuspicionBubble();

        // Knockdown playerLogicEntity / spawn particle effect
        float electrocutionModifier = aie.GetElectrocutionModifier();
        // A modifier of 0 or below skips damage and FX, but the suspicion bubble above and the
        // noise below still happen.
        if (electrocutionModifier > 0)
        {
            Health health = aie.GetComponent<Health>();
            if (health != null)
            {
                UID uid = GetComponent<UID>();
                Transform objt = (uid != null) ? uid.transform : null;
                // Pushes along the reference's backward axis: with knockback 4 and modifier 0.5,
                // the push has length 2, and damage drawn from 100 to 200 is halved to 50 to 100.
                Vector3 dir = -m_KnockbackDirectionObj.forward * m_Knockback * electrocutionModifier;
                // This object's transform is passed as the damage source only if it carries a UID;
                // otherwise null is passed.
                health.Do_damage(new Damage_data(WeaponAmmoType.standard, Random.Range(m_DamageMin, m_DamageMax) * electrocutionModifier, m_EMPDamage, objt, 0, 0, dir, null, null, 0, false, true), true);

                if (m_FXTemplate != null)
                {
                    TrashMan.spawn(m_FXTemplate, m_FXSpawnPoint.position, m_FXSpawnPoint.rotation);
                }
            }
        }

        // Send Electrocute loud noise
        if (m_SendLoudNoiseOnfail && !Projectile.InSilentVolume(transform.position))
        {
            AIWorld world = AIWorld.Get();
            // The range is 85% of the standard enemy hearing range, and the message is sent to all
            // groups.
            Message loud_noise_msg = Message.CreateMessage(EventMessageType.NOISE_DANGER_LOUD, transform, transform.position, AIWorld.ms_StandardEnemyHearingRange * 0.85f, 0.7f, Message.AllGroups, false);
            world.AddMessage(loud_noise_msg);
        }
    }

    private void CreateSuspicionBubble()
    {
        SuspicionBubbleCreator bubleCreator = GetComponent<SuspicionBubbleCreator>();
        if (bubleCreator != null)
        {
            bubleCreator.CreateSuspicionBubble();
        }
    }
    
    public bool ShouldFinishInteraction(AIEntity aie)
    {
        return false;
    }

    public void ApplyNonInteractive()
    {
    }
}
