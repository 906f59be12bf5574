// Stand-in for Amplify Color: the camera effect that grades colours through a lookup texture and blends to another.
// Nothing is drawn here, so a blend finishes at once.
using System;
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public void BlendTo(Texture blendTargetLUT, float blendTimeInSec, Action onFinishBlend)
	{
		onFinishBlend?.Invoke();
	}
}
