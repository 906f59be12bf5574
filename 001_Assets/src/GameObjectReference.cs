using UnityEngine;

/// <summary>
/// Points at another object of the scene, such as the target of a story link.
/// </summary>
public class GameObjectReference : MonoBehaviour
{
    public GameObject m_OtherGameObject;
}
