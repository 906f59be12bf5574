/*
 * Immutable grid cell key of X, Z and group with value equality and a matching hash, so equal keys
 * collapse in hash collections; None marks the empty value with -1 in each field.
 */
using System;
using Random=UnityEngine.Random;
using UnityEngine;

public class AIGridRef
{
	public readonly int m_X;
	public readonly int m_Z;
	public readonly int m_Group;


	public AIGridRef ( int _x, int _z, int _group )
	{
		m_X = _x;
		m_Z = _z;
		m_Group = _group;
	}


	public static readonly AIGridRef None = new AIGridRef (-1, -1, -1);


	public int X
	{
		get { return m_X; }
	}

	
	public int Z
	{
		get { return m_Z; }
	}

	public int Group
	{
		get { return m_Group; }
	}

	public bool Match ( int _x, int _z, int _group )
	{
		return m_X == _x && m_Z == _z && m_Group == _group;
	}

	protected bool Equals ( AIGridRef other )
	{
		return m_X == other.m_X && m_Z == other.m_Z && m_Group == other.m_Group;
	}

	public override bool Equals ( System.Object obj )
	{
		if ( ReferenceEquals ( null, obj ) )
		{
			return false;
		}
		if ( ReferenceEquals ( this, obj ) )
		{
			return true;
		}
		// Exact type check: a subclass never equals a base instance.
		if ( obj.GetType () != GetType () )
		{
			return false;
		}
		return Equals ( (AIGridRef) obj );
	}

	public override int GetHashCode ()
	{
		unchecked
		{
			// Multiply by 397 then XOR each field, wrapping on overflow; (1,2,3) gives 397^2=399,
			// then 158403^3=158400.
			int result = m_X;
			result = ( result * 397 ) ^ m_Z;
			result = ( result * 397 ) ^ m_Group;
			return result;
		}
	}
}
