/*
 * Adds no fields or behaviour of its own to the QBase it extends.
 */
using UnityEngine;
using System;

[Serializable] 
public class QContainer : QBase 
{
}
