/*
 * Holds two public integer fields, a width and a height, with no behaviour of its own.
 */
using UnityEngine;

public class ResChanger : MonoBehaviour
{
	public int m_Width;

	public int m_Height;
}
