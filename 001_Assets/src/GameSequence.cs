/*
 * Runs the game's top-level loop forever. It hides all children on start, then on each pass runs
 * the login, intro, main game, outro, credits and logout routines in order.
 */
using UnityEngine;
using System.Collections;

public class GameSequence : MonoBehaviour
{
  // Use this for initialization
  void Start()
  {
    gameObject.SetActiveChildren( false );
    StartCoroutine( GamePlay() );
  }

  IEnumerator GamePlay()
  {
    while( true )
    {
      // The load-finish wait, the Dx11 routine and the optional splash run only on passes where
      // the application is still loading.
      if( Manager.ptr.LoadingApplication )
      {
        yield return this.WaitForBool( () => Manager.ptr.LoadingApplication, false );
        yield return StartCoroutine( Manager.ptr.Dx11FixRoutine( ) );
        if( Manager.ShowSplash )
        {
          yield return Manager.ptr.DoSplash( );
        }
      }

      Manager.ptr.GameOver( false );

      yield return Manager.ptr.DoUserLogin( );

      yield return Manager.ptr.DoIntro( );

      yield return Manager.ptr.DoMainGame( );

      if( Manager.ptr.GameIsComplete )
      {
        yield return Manager.ptr.DoOutro( );
      }

      // Checked again after the outro, so credits follow only if the game is still complete.
      if( Manager.ptr.GameIsComplete )
      {
        yield return Manager.ptr.DoCredits( );
      }

      yield return Manager.ptr.DoLogout( );
    }
  }
}
