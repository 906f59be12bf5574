/*
 * Each setter takes a copy of the element's navigation from ExplicitNavigation, with its mode
 * switched to explicit, changes one direction and writes the copy back, so the other directions
 * keep their targets.
 */
using UnityEngine.UI;

/// <summary>
/// Sets one explicit keyboard navigation neighbour of a UI element; null leaves that way empty.
/// </summary>
public static class SelectableExtensions
{
    public static void SetSelectOnUp(this UnityEngine.UI.Selectable selectable, UnityEngine.UI.Selectable target)
    {
        Navigation navigation = ExplicitNavigation(selectable);
        navigation.selectOnUp = target;
        // Navigation is a struct, so the change takes effect only through this assignment.
        selectable.navigation = navigation;
    }

    public static void SetSelectOnDown(this UnityEngine.UI.Selectable selectable, UnityEngine.UI.Selectable target)
    {
        Navigation navigation = ExplicitNavigation(selectable);
        navigation.selectOnDown = target;
        selectable.navigation = navigation;
    }

    public static void SetSelectOnRight(this UnityEngine.UI.Selectable selectable, UnityEngine.UI.Selectable target)
    {
        Navigation navigation = ExplicitNavigation(selectable);
        navigation.selectOnRight = target;
        selectable.navigation = navigation;
    }

    private static Navigation ExplicitNavigation(UnityEngine.UI.Selectable selectable)
    {
        // Starting from the current settings keeps any neighbours already set on the other
        // directions.
        Navigation navigation = selectable.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        return navigation;
    }
}
