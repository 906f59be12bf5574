using UnityEngine;

/// <summary>
///  contains and disables all the tutorials when the game loads
/// </summary>
public class TutorialParent : MonoBehaviour
{
	private void Awake()
	{
        SaveGame.OnReset += OnReset;
        SaveGame.OnLoadComplete += OnLoadGameComplete;
	}
	
    /// <summary>
    /// Tutorials should only be shown the first time a player plays the game. Show/Hide it according
    /// to save game data as the map resets.
    /// </summary>
    private void OnReset(int pass, bool lastPass)
    {
        // On the last reset pass the parent is shown again so its children can run; the
        // load-complete handler then decides whether it stays on.
        if (lastPass)
        {
            gameObject.SetActive(true);

        }
        else if (pass == 0)
        {
            // Only the first pass hides it; passes in between leave the state unchanged.
            gameObject.SetActive(false);
        }
    }

    public static void DisableTutorials()
    {
        TutorialParent t = FindObjectOfType<TutorialParent>();
        if (t)
        {
            t.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Could not find tutorial pointer.");
        }
    }

    /// <summary>
    /// Disable the tutorial if the player has finished the first level. (They know how to play already)
    /// </summary>
    private void OnLoadGameComplete()
    {
        // Runs after load, so it overrides whatever the reset passes left.
        bool enable = !ProgressionManager.Get().HasFinishedTutorial();
		gameObject.SetActive(enable);
    }

    private void OnDestroy()
    {
        // Unsubscribe the static events so a destroyed parent is not called on later resets.
        SaveGame.OnReset -= OnReset;
        SaveGame.OnLoadComplete -= OnLoadGameComplete;
    }
}
