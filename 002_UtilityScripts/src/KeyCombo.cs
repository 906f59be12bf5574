/*
 * Tracks progress through a fixed key sequence and runs an action once the whole sequence has been
 * pressed in order. The owner must call Update every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeyCombo
{
    public static readonly KeyCode[] BigHeadCombo = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A, KeyCode.Return};

    protected List<KeyCode> m_Keys;
    protected Action m_KeyComboAction;
    protected int m_CurrentKey;

    public static KeyCombo NewComboHandler(Action action, params KeyCode[] keys)
    {
        KeyCombo keyCombo = new KeyCombo
        {
            m_Keys = keys.ToList(),
            m_KeyComboAction = action
        };
        return keyCombo;
    }

    public void Update()
    {
        if (m_Keys.Count == 0)
        {
            return;
        }

        // Only a key-down of the next expected key advances m_CurrentKey; any other key-down
        // starts the sequence over from its first key.
        if (Input.GetKeyDown(m_Keys[m_CurrentKey]))
        {
            m_CurrentKey++;

            if (m_CurrentKey >= m_Keys.Count)
            {
                Debug.LogFormat("Executing key combo");
                m_KeyComboAction.SafeInvoke();
                m_CurrentKey = 0;
            }
        }
        else if (Input.anyKeyDown)
        {
            m_CurrentKey = 0;
        }
    }
}
