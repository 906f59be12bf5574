/*
 * Provides a UI button that either opens an external bug-report page in the browser or saves a
 * screen capture as a timestamped JPEG in the persistent data folder. It also hides itself
 * whenever the debug option for hiding it changes. ButtonPressed maps an integer id from the UI to
 * one of the two actions. PrintScreen builds the file path and posts a pop-up message, then hands
 * the capture to a coroutine that waits for the frame to finish rendering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui
{
    public class ReportBugButton : MonoBehaviour
    {
        /// <summary>
        /// The underlying values 0 and 1 are the ids that ButtonPressed receives, so reordering
        /// these members changes which action a UI button triggers.
        /// </summary>
        public enum ButtonType
        {
            reportBug = 0,
            screenShot,
        }

        public Text m_Text;
        public Transform m_ReportBugButton;
        public Transform m_ScreeShotButton;

        /// <summary>
        /// Subscribes to the static debug-options event so that the whole game object shows or
        /// hides when the option changes.
        /// </summary>
        void Start()
        {
            DebugOptions.OnHideReportBugOptionUpdate += new DebugOptions.HideReportBugOptionUpdated(HideOptionUpdated);
        }

        void HideOptionUpdated(bool hide)
        {
            gameObject.SetActive(!hide);
        }

        /// <summary>
        /// Casts the raw id to ButtonType. Any id other than 0 or 1 matches no case and does
        /// nothing.
        /// </summary>
        public void ButtonPressed( int id )
        {
            switch( (ButtonType)id )
            {
                case ButtonType.reportBug:
                {
                    ReportBug();
                    break;
                }

                case ButtonType.screenShot:
                {
                    PrintScreen();
                    break;
                }
            }
        }

        public void ReportBug()
        {
            Debug.Log( "Report a bug" );
            Application.OpenURL( "http://game.example/bugreport/" );
        }

        public void PrintScreen()
        {
            DateTime now = System.DateTime.Now;
            // The name embeds the local time down to the second, so two captures within the same
            // second share a path and the later write replaces the earlier file.
            string filename = Application.persistentDataPath + "/SatelliteReign_ScreenCapture_" + now.ToString( "yyyy_MM_dd__HH_mm_ss" ) + ".jpg";
            Debug.Log( "Screenshot taken: " + filename );
            // The message is posted before the file exists, because the pixels are only read and
            // written later in the coroutine.
            Manager.GetUIManager().GetEventPopUpUi().AddMessage( "Screenshot taken: " + filename, "OpenPersistantPath", null, 50.0f, false );
            StartCoroutine( ScreenshotEncode( filename ) );
        }

        IEnumerator ScreenshotEncode( string path )
        {
            // ReadPixels has to run after rendering completes, otherwise it would read a partly
            // drawn frame.
            yield return new WaitForEndOfFrame();

            Texture2D tex;
            tex = new Texture2D( Screen.width, Screen.height, TextureFormat.RGB24, false );
            tex.ReadPixels( new Rect( 0f, 0f, Screen.width, Screen.height ), 0, 0 );
            tex.Apply();

            // Yields one frame between reading the pixels and encoding the JPEG, which spreads the
            // work over two frames.
            yield return 0;

            byte[] bytes = tex.EncodeToJPG();

            System.IO.File.WriteAllBytes( path, bytes );

            // Releases the temporary texture once its bytes are on disk.
            GameObject.DestroyObject( tex );
        }
    }
}
