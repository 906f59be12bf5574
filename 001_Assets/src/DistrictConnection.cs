/*
 * Pairs two facilities with one interactable for each direction between them.
 */
using UnityEngine;

public class DistrictConnection : MonoBehaviour
{
	public Facility m_FacilityA;

	public Facility m_FacilityB;

	public BasicInteractable m_AtoB;

	public BasicInteractable m_BtoA;
}
