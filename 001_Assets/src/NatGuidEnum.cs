/*
 * Converts a string to a NatGuid, treating null or empty as None.
 */
using UnityEngine;

public static class NatGuidEnum
{
    public static NatGuid ParseNatGuid(string _natGuidStr)
    {
        return string.IsNullOrEmpty(_natGuidStr) ? NatGuid.None : (NatGuid)System.Enum.Parse(typeof(NatGuid), _natGuidStr);
    }
}
