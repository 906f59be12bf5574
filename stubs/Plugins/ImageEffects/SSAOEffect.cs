// Stand-in for the engine's standard-assets image effects: SSAOEffect, the screen-space ambient occlusion effect
// on the camera, which the options turn on and off. Nothing is drawn here.
using UnityEngine;

public class SSAOEffect : MonoBehaviour
{
}
