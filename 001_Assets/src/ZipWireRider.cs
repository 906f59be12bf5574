/*
 * Holds an AI entity riding a zip wire and whether it had a weapon out.
 */
using UnityEngine;

public class ZipWireRider
{
    public AIEntity m_AiEntity;

    public bool m_HadWeaponOut;
}
