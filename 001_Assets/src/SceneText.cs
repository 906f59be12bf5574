using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug text placed at points of the world (the cover scores an AI worked out), kept until
/// cleared; it goes away with its owner.
/// </summary>
public class SceneText : MonoBehaviour
{
    public Transform m_Owner;

    private List<KeyValuePair<Vector3, string>> m_Texts = new List<KeyValuePair<Vector3, string>>();

    public void Add(Vector3 _pos, string _str)
    {
        m_Texts.Add(new KeyValuePair<Vector3, string>(_pos, _str));
    }

    public void Clear()
    {
        m_Texts.Clear();
    }

    void Update()
    {
        if (m_Owner == null)
        {
            Destroy(gameObject);
        }
    }
}
