using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A shape of the map outlined by its points; a point that is destroyed leaves the shape.
/// </summary>
public class DMMapShape : MonoBehaviour
{
    public List<DMMapPoint> points = new List<DMMapPoint>();

    public void RemovePoint(DMMapPoint point)
    {
        points.Remove(point);
    }
}
