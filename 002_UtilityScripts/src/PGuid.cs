/*
 * Stores an identifier as a serialized string and parses it into a Guid on each read, giving
 * Guid.Empty when the string is empty.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PGuid : MonoBehaviour
{
    [SerializeField]
    protected string m_Id = String.Empty;
    public Guid Guid
    {
        get
        {
            if (string.IsNullOrEmpty(m_Id))
            {
                return Guid.Empty;
            }

            try
            {
                return new Guid(m_Id);
            }
            catch (Exception exception)
            {
                // An unparseable string is logged, replaced with a newly generated id, and that
                // new value is returned.
                Debug.LogError(transform.fullname() + " bad PGuid >" + m_Id + "< exception:" + exception, gameObject);
                Generate();
                return new Guid(m_Id);
            }
        }
    }

    public override string ToString()
    {
        return base.ToString() + Guid;
    }

    public void Generate()
    {
        m_Id = Guid.NewGuid().ToString();
    }
}
