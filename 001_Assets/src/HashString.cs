/*
 * Pairs a string with its Animator hash, so one value can be used where either the text or the int
 * hash is expected, converting implicitly both ways.
 */
using UnityEngine;

public class HashString
{
    string m_String;
    int m_Hash;

    public HashString(string _str)
    {
        m_String = _str;
        m_Hash = Animator.StringToHash(_str);
    }

    override public string ToString()
    {
        return m_String;
    }
    public static implicit operator int( HashString hs)
    {
        return hs.m_Hash;
    }

    public static implicit operator HashString( string _str)
    {
        return new HashString(_str);
    }
}
