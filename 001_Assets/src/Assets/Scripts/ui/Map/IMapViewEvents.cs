using UnityEngine;

namespace Assets.Scripts.ui.Map
{
    /// <summary>
    /// Receiver of objects picked on the map view.
    /// </summary>
    public interface IMapViewEvents
    {
        void OnObjectSelected(GameObject selectedObject);
    }
}
