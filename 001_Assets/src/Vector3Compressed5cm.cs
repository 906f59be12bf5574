/*
 * Stores a Vector3 as whole twentieths of a unit, a 0.05 step, and converts back implicitly.
 */
using System;
using UnityEngine;

public struct Vector3Compressed5cm {
    public const Single Nearest5CM = 20;

    public Vector3Compressed5cm(Vector3 _delta) {
        // The cast truncates toward zero: 0.12 gives 2.4, then 2, then 0.1 back; -0.12 gives -2,
        // then -0.1.
        x = (Int32)(_delta.x * Nearest5CM);
        y = (Int32)(_delta.y * Nearest5CM);
        z = (Int32)(_delta.z * Nearest5CM);
    }


    public Int32 x;
    public Int32 y;
    public Int32 z;

    public static implicit operator Vector3(Vector3Compressed5cm v3) {
        Vector3 outVec;
        outVec.x = ((Single)v3.x) / Nearest5CM;
        outVec.y = ((Single)v3.y) / Nearest5CM;
        outVec.z = ((Single)v3.z) / Nearest5CM;
        return outVec;
    }
}
