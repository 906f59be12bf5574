/*
 * Checks that a key combo fires its callback only when its keys arrive in order, driving each
 * press through one engine frame and one combo update; the engine loop is reset around every test.
 */
using System;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class UtilityTests : IDisposable
{
    public UtilityTests()
    {
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }

    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        KeyComboFrame();
        Input.SetKey(key, false);
    }

    static KeyCombo ms_Combo;

    static void KeyComboFrame()
    {
        EngineLoop.Frame(0.02f);
        ms_Combo.Update();
    }

    [Fact]
    public void KeyComboFiresOnItsSequenceAndAWrongKeyStartsOver()
    {
        int fired = 0;
        ms_Combo = KeyCombo.NewComboHandler(() => fired++, KeyCode.A, KeyCode.B);
        Press(KeyCode.A);
        // C breaks the A-then-B sequence, so the B that follows does not fire.
        Press(KeyCode.C);
        Press(KeyCode.B);
        Assert.Equal(0, fired);
        Press(KeyCode.A);
        Press(KeyCode.B);
        Assert.Equal(1, fired);
    }
}
