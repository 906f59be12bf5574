/*
 * Callback signature taking a MeshRenderer, a list of MeshRenderers and an int, returning nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public delegate void CheckValidMR(MeshRenderer _uid, List<MeshRenderer> lmr, int i);
