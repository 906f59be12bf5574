/*
 * Serializable civilian AI reference with four floats, each defaulting to one.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

[Serializable]
public class CivilianSpawn 
{
	public CivilianAI m_Civ;
	
	public float[] m_Red_Ind_Grid_CBD = new float[]{ 1,1,1,1 };
}
