using UnityEngine;

namespace Assets.Scripts.Util
{
    /// <summary>
    /// Told when a component has been added to the target object.
    /// </summary>
    public interface IComponentAddedHandler
    {
        void ComponentAdded<T>(T component, GameObject target);
    }
}
