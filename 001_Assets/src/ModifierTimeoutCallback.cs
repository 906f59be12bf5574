/*
 * Delegate called with the ModifierType whose timeout ran out.
 */
using UnityEngine;

public delegate void ModifierTimeoutCallback(ModifierType _type);
