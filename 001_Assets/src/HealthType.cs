/*
 * Classifies a health holder as organic, inorganic or structure.
 */
using UnityEngine;

public enum HealthType
{
	Organic,
	Inorganic,
	Structure
};
