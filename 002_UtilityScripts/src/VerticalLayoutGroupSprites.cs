using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out child objects from top down. IMPORTANT: Child objects are assumed to have sprite renderers.
/// Manually set child positions are lost so don't do that.
/// This class only updates if a child is destroyed or when it is created, enabled or disabled and it has a ChildrenMonitor.
/// If this is now required it could be extended to check for child state changes in Update() which would cause automatic updates
/// because changes to child scaling or position...so probably better to manually trigger update with AutoArrange(). 
/// An advantage of this class over a GridLayout is that child sprites can differ in size vertically and thus require variable spacing.
/// </summary>
[RequireComponent(typeof(ChildrenMonitor))]
[ExecuteInEditMode]
public class VerticalLayoutGroupSprites : MonoBehaviour
{
    /// <summary>
    /// Lay out child objects from top down.
    /// </summary>
    public void AutoArrange()
    {
        // Height is the sum of the bounds of active children only, so inactive children take no
        // space.
        float height;
        List<Renderer> childRenderers = GetChildRenderers(out height);

        // Position all child objects so they are centered and within our area.
        float currY = height / 2;
        foreach (Renderer childRenderer in childRenderers)
        {
            if (childRenderer.gameObject.activeSelf == false)
                continue;

            // Despite the name this is the world-space height of the bounds, which includes both
            // transform and sprite scale.
            float spriteWidth = childRenderer.bounds.size.y;

            // Only y is set; each child keeps its own x position.
            childRenderer.transform.localPosition = new Vector2(childRenderer.transform.localPosition.x, currY - spriteWidth / 2);

            // Each later child is placed one full height lower, so the first child in hierarchy
            // order sits on top.
            currY -= spriteWidth;
        }
    }

    /// <summary>
    /// Get the heights of all child renderers and total height of all renderers.
    /// </summary>
    /// <param name="height">Returns total height of renderers in local units.</param>
    private List<Renderer> GetChildRenderers(out float height)
    {
        height = 0;
        List<Renderer> childRenderers = new List<Renderer>(transform.childCount);
        foreach (Transform child in transform)
        {
            // Children without a Renderer are skipped and neither positioned nor counted in the
            // height.
            Renderer renderer = child.GetComponent<Renderer>();
            // It is very easy to drag a sprite into the hierarchy as a parent instead of as a child by mistake.
            // I think it would be worthwhile to omit non-childs without renderers because that's just going to be an error.
            // The height of child objects includes both their transform scale and sprite scale.
            if (renderer != null && renderer.gameObject.activeSelf)
            {
                childRenderers.Add(renderer);
                height += renderer.bounds.size.y;
            }
        }
        return childRenderers;
    }

    private void Awake()
    {
        // Registration happens in Awake so arrangement also runs in edit mode, given
        // ExecuteInEditMode.
        RegisterForChildEvents();
    }

    private void OnDestroy()
    {
        // Unsubscribes from the same monitor so its events no longer call into a destroyed object.
        DeregisterForChildEvents();
    }

    private void RegisterForChildEvents()
    {
        // .OnCreate is handled by OnChildEnabled rather than in the ChildrenMonitor because child objects are generally
        // not activeInHierarchy when they are created (which would be the only event we need). The ChildrenMonitor.OnCreate event
        // does not solve this problem because it in turn relies on the child.OnCreate. So the fact that the child is disabled when it is
        // created is presumably why we don't get the OnCreate event and instead get triggered with OnEnable.
        ChildrenMonitor monitor = GetComponent<ChildrenMonitor>();
        monitor.OnDestroyEvent += OnChildEvent;
        monitor.OnDisableEvent += OnChildEvent;
        monitor.OnEnableEvent += OnChildEvent;
    }

    private void DeregisterForChildEvents()
    {
        ChildrenMonitor monitor = GetComponent<ChildrenMonitor>();
        monitor.OnDestroyEvent -= OnChildEvent;
        monitor.OnDisableEvent -= OnChildEvent;
        monitor.OnEnableEvent -= OnChildEvent;
    }

    private void OnChildEvent(GameObject obj)
    {
        // Any child change triggers a full relayout; the event argument is not used.
        AutoArrange();
    }
}
