/*
 * Gives animation events a target method; AnimEvent accepts a string and does nothing.
 */
using UnityEngine;

public class AnimEventReceiver : MonoBehaviour
{
	public void AnimEvent(string _str)
	{
	}
}
