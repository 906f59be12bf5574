/*
 * Holds references to a character rig's bones and attachment nodes, set in the Unity inspector,
 * for other components to look up.
 */
using UnityEngine;

public class RigReference : MonoBehaviour
{
    [HideInInspector]
    public Transform[] m_Bones;
    public Transform m_MiniMechNode;
    public Transform m_WeaponNodeLeft;
    public Transform m_WeaponNodeRight;
    public Transform m_ShieldNode;
    public GunAimIK m_AimIK;
    public Transform[] m_TorchNodes;
    public Transform m_AssassinSwordNode;
};
