/*
 * Hands the inspector-chosen agent class to the components of a prefab instance once the container
 * builds it. Construct runs the base construction first, which supplies UiPrefabInstance, and then
 * assigns the class by reflection. Any MonoBehaviour with a writable public property named
 * AgentClass receives the value. No interface or base class is needed for this.
 */
using System.Reflection;
using UnityEngine;

public class AgentElementContainer : UiPrefabContainer
{
    public static readonly string AgentClassPropertyName = "AgentClass";

    [Tooltip("Agent class of the contained ui element")]
    public AgentAI.AgentClass m_AgentClass;

    [Tooltip("All components in children of prefab instance will be searched and have their AgentClass assigned")]
    public bool m_IncludeChildren;

    public AgentAI.AgentClass AgentClass
    {
        get
        {
            return m_AgentClass;
        }
    }

    protected override void Construct()
    {
        base.Construct();
        AssignAgentClassToComponents();
    }

    /// <summary>
    /// Looks only at the instance root's components unless m_IncludeChildren is set, in which case
    /// it searches the whole subtree. Null entries in the component array are skipped. GetProperty
    /// with no binding flags finds public properties only. A read-only AgentClass property is left
    /// alone. A writable property of another type makes SetValue throw.
    /// </summary>
    private void AssignAgentClassToComponents()
    {
        MonoBehaviour[] monoComponents = !m_IncludeChildren
            ? UiPrefabInstance.GetComponents<MonoBehaviour>()
            : UiPrefabInstance.GetComponentsInChildren<MonoBehaviour>();

        foreach(MonoBehaviour monoBehaviour in monoComponents)
        {
            if(monoBehaviour != null)
            {
                PropertyInfo propertyInfo = monoBehaviour.GetType().GetProperty(AgentClassPropertyName);
                if(propertyInfo != null && propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(monoBehaviour, AgentClass, null);
                }
            }
        }
    }
}
