/*
 * Serializable pairing of a prefab transform with a body slot.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

[Serializable]
public class GorePart 
{
	public Transform m_Prefab;
	public WardrobeManager.BodySlot m_Bone;
}
