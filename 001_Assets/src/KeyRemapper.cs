/*
 * Stores rebindable key bindings and answers input queries against them. KeyRemap is one binding:
 * a string ID, a main key, an optional modifier, and a backup slot so an edit can be undone with
 * Backup and then Restore. Init, which Start calls, fills an ID-keyed dictionary from the user
 * options' key list, and the instance queries read that dictionary. Most static helpers read the
 * user list directly or work only on a KeyCode. Bindings whose ID parses as an integer count as
 * ability shortcuts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AdvancedInspector;

[System.Serializable]
[AdvancedInspector]
[Expandable]
public class KeyRemap
{
    [Inspect]
    public string m_ID;
    [Inspect]
    public string m_Description;
    [Inspect]
    public KeyCode m_Modifier;
    [Inspect]
    public KeyCode m_Key;
    KeyCode m_ModifierBackup;
    public KeyCode m_KeyBackup;

    public KeyRemap() { }

    /// <summary>
    /// Copies the ID, description and both keys but not the backup slots, so calling Restore on a
    /// copy before its own Backup resets both keys to KeyCode.None.
    /// </summary>
    public KeyRemap( KeyRemap x )
    {
        m_ID = x.m_ID;
        m_Description = x.m_Description;
        m_Modifier = x.m_Modifier;
        m_Key = x.m_Key;
    }

    public void Backup()
    {
        m_ModifierBackup = m_Modifier;
        m_KeyBackup = m_Key;
    }

    public void Restore()
    {
        m_Modifier = m_ModifierBackup;
        m_Key = m_KeyBackup;
    }

    public bool Empty()
    {
        return string.IsNullOrEmpty( m_ID );
    }
};

public class KeyRemapper : MonoBehaviour
{
    [SerializeField]
    public Dictionary<string, KeyRemap> m_KeyLookup = new Dictionary<string, KeyRemap>();
    private static readonly List<KeyCode> ModifierKeys = new List<KeyCode> {
        KeyCode.LeftControl,
        KeyCode.LeftAlt,
        KeyCode.LeftShift,
        KeyCode.RightControl,
        KeyCode.RightAlt,
        KeyCode.RightShift,
        KeyCode.LeftCommand,
        KeyCode.RightCommand
    };

    private void Start()
    {
        Init();
    }

    public void Init()
    {
        // Entries are keyed by m_ID, so a later entry with the same ID replaces an earlier one.
        // Entries already in the dictionary stay if Init runs again.
        List<KeyRemap> m_Keys = DebugOptions.GetUser().m_Keys;
        for( int i = 0; i < m_Keys.Count; ++i )
        {
            m_KeyLookup[m_Keys[i].m_ID] = m_Keys[i];
        }
    }

    public static bool AnyModifierDown()
    {
        return ModifierKeys.Any( Input.GetKey );
    }

    public static bool ValidModifierKey( KeyCode keyCode )
    {
        return ModifierKeys.Contains( keyCode );
    }

    /// <summary>
    /// Returns true for an unknown ID. For a binding with modifier None it returns false while any
    /// of the eight modifier keys is held, e.g. while LeftShift is down.
    /// </summary>
    public bool IsModifierValid( string _keyCode )
    {
        KeyRemap key = null;

        if( m_KeyLookup.TryGetValue( _keyCode, out key ) )
        {
            if( key.m_Modifier == KeyCode.None )
            {
                return ( !AnyModifierDown() );
            }
            return Input.GetKey( key.m_Modifier );
        }

        // if the lookup is blank then no modifier has to be used
        return true;
    }

    internal KeyCode GetKeyCode( string _keyCode )
    {
        KeyRemap key = null;

        if( m_KeyLookup.TryGetValue( _keyCode, out key ) )
        {
            return key.m_Key;
        }

        return KeyCode.None;
    }


    /// <summary>
    /// Searches the user's key list directly rather than m_KeyLookup and returns the first entry
    /// whose ID equals the ability ID written in decimal, e.g. 12 matches "12".
    /// </summary>
    public static KeyRemap GetMappingForAbility( int abilityId )
    {
        string mappingId = abilityId.ToString();

        foreach( KeyRemap km in DebugOptions.GetUser().m_Keys )
        {
            if( km.m_ID.CompareTo( mappingId ) == 0 )
                return km;
        }

        return null;
    }

    public static string GetKeyName( KeyCode keyCode )
    {
        if( keyCode == KeyCode.Equals ) { return "="; }
        // The token is built from the enum name, e.g. KeyCode.Space gives "KEY_CODE_Space". A
        // missing translation yields an empty string.
        string keyLocStr = "KEY_CODE_" + keyCode;
        string s = TextManager.GetLoc( keyLocStr, false, false );
        return !string.IsNullOrEmpty( s ) ? s : string.Empty;
    }

    public static string GetKeyNameShort( KeyCode keyCode )
    {
        string keyLocStr = "KEY_CODE_SHORT_" + keyCode;
        string s = TextManager.GetLoc( keyLocStr, false, false );
        // KeyCode.Equals only gets its "=" special case here through the fallback, after the short
        // token lookup finds nothing.
        return !string.IsNullOrEmpty( s ) ? s : GetKeyName( keyCode );
    }

    public static KeyCode SelectAllHijacked()
    {
        return KeyCode.Alpha5;
    }

    public static KeyCode SelectAllAgents()
    {
        return KeyCode.Alpha6;
    }

    public static bool CanRemapKeyCode( KeyRemap _keyRemap )
    {
        return ( _keyRemap == null || _keyRemap.m_Key == KeyCode.Escape ) == false;
    }


    public static bool IsAbilityShortcut( KeyRemap _kr )
    {
        return ( GetAbilityId( _kr ) != -1 );
    }

    /// <summary>
    /// Only IDs that parse as an int are ability IDs. Text IDs yield -1, which IsAbilityShortcut
    /// reads as no ability.
    /// </summary>
    public static int GetAbilityId( KeyRemap _kr )
    {
        int i;
        if( int.TryParse( _kr.m_ID, out i ) )
        {
            // only numerical keys allowed as a hijacking shortcut
            return i;
        }

        return -1; // -1 means not an ability shortcut
    }
}
