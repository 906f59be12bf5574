/*
 * Attribute for any code element that records one name in m_name.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.All)]
public class Bindable : Attribute
{
	//
	// Fields
	//
	public string m_name;

	//
	// Constructors
	//
	public Bindable(string name)
	{
		this.m_name = name;
	}
}
