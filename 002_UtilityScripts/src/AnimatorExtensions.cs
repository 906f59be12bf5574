/*
 * Coroutine helpers that play an Animator state from its start and finish once it has run one full
 * normalized cycle.
 */
using System.Collections;
using UnityEngine;

public static class AnimatorExtensions
{
    public static Coroutine PlayAndWait(this Animator thisAnimator, MonoBehaviour routineHost, string stateName, int layer = 0)
    {
        return routineHost.StartCoroutine(PlayAndWaitRoutine(thisAnimator, Animator.StringToHash(stateName), layer));
    }

    public static IEnumerator PlayAndWaitRoutine(this Animator thisAnimator, int stateNameHash, int layer = 0)
    {
        thisAnimator.Play(stateNameHash, layer, 0f);
        // Waits a frame, then keeps waiting until the layer reports the requested state, because
        // Play takes effect on a later update.
        yield return null;
        while (thisAnimator.GetCurrentAnimatorStateInfo(layer).shortNameHash != stateNameHash)
        {
            yield return null;
        }

        float startTime = thisAnimator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
        // Note - This will not nec finish if you animate time.
        while (thisAnimator.GetCurrentAnimatorStateInfo(layer).normalizedTime < startTime + 1f)
        {
            yield return null;
        }
    }
}
