/*
 * Carries the data of a map view click: the pointer button, the raycast hits and the mouse
 * position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.ui.Map
{
    public class MapViewClickEventArgs : EventArgs
    {
        public PointerEventData.InputButton Button { get; set; }
        public RaycastHit[] Hits { get; set; }
        public Vector2 MousePosition { get; set; }
    }
}
