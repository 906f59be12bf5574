/*
 * Callback signature that receives one Unity Vector3 position and returns nothing.
 */
using UnityEngine;

public delegate void BestFoundPos(Vector3 _pos);
