/*
 * Renders this object's camera into an offscreen texture at a fixed resolution and saves it as a
 * timestamped PNG. A shot is taken on request or on Ctrl+keypad period. With debug on, Shift
 * shortcuts also toggle and adjust an FX_BufferTest component on the same object.
 */
using UnityEngine;
using System.IO;
using System;

public class HiResScreenShots : MonoBehaviour
{
	public int resWidth = 3840; 
	public int resHeight = 2160;
	
	private bool takeHiResShot = false;
	
	public static string ScreenShotName( int width, int height )
	{
		// Produces e.g. .../screenshots/screen_3840x2160_<timestamp>.png; the screenshots folder
		// must already exist, since File.WriteAllBytes does not create folders.
		return string.Format( "{0}/screenshots/screen_{1}x{2}_{3}.png",
		                      Application.dataPath,
		                      width, height,
		                      DateTime.Now.ToString( "yyyy-MM-dd_HH-mm-ss" ) );
	}
	
	public void TakeHiResShot()
	{
		takeHiResShot = true;
	}
	
	void Update()
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			if ( Input.GetKeyDown( KeyCode.R) && Input.GetKey( KeyCode.LeftShift))
			{
				FX_BufferTest fx =  GetComponent<FX_BufferTest>();
				Debug.LogError(" HiResSCreenSHot pressed R "+fx);
				if (fx != null)
				{
					fx.enabled =  !fx.enabled;
					Debug.LogError(" HiResSCreenSHot pressed R "+fx.enabled);
				}
		
			}
			
			if ( Input.GetKeyDown( KeyCode.T) && Input.GetKey( KeyCode.LeftShift))
			{
				FX_BufferTest fx =  GetComponent<FX_BufferTest>();
				// Shift+T and Shift+Y step bufferId down and up within 0 to 4.
				if ( fx.bufferId > 0 )
				{
					fx.bufferId --;
				}
			}
							
			if ( Input.GetKeyDown( KeyCode.Y) && Input.GetKey( KeyCode.LeftShift))
			{
				FX_BufferTest fx =  GetComponent<FX_BufferTest>();
				if ( fx.bufferId < 4 )
				{
					fx.bufferId ++;
				}
			}
			if ( Input.GetKeyDown( KeyCode.G) && Input.GetKey( KeyCode.LeftShift))
			{
				FX_BufferTest fx =  GetComponent<FX_BufferTest>();
				// Shift+G and Shift+H step bufferChannel through its int values 0 to 4.
				int bC = (int)fx.bufferChannel;
				if ( bC > 0 )
				{
					bC --;
					fx.bufferChannel = (FX_BufferTest.BufferChannel)bC;
				}
			}
			
			if ( Input.GetKeyDown( KeyCode.H) && Input.GetKey( KeyCode.LeftShift))
			{
				FX_BufferTest fx =  GetComponent<FX_BufferTest>();
				int bC = (int)fx.bufferChannel;
				if ( bC < 4 )
				{
					bC ++;
					fx.bufferChannel = (FX_BufferTest.BufferChannel)bC;
				}
			}
		
		}
	}
	
	/// <summary>
	/// Runs after all Update calls, so a TakeHiResShot request made earlier in this frame is
	/// captured in the same frame.
	/// </summary>
	void LateUpdate()
	{
		takeHiResShot |= ( Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown( KeyCode.KeypadPeriod ) );
		if (takeHiResShot)
		{
			RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
			GetComponent<Camera>().targetTexture = rt;
			Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
			GetComponent<Camera>().Render();
			RenderTexture.active = rt;
			screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
			// The camera target and the active texture are cleared before the texture is
			// destroyed, so neither is left pointing at it.
			GetComponent<Camera>().targetTexture = null;
			RenderTexture.active = null;
			Destroy(rt);
			byte[] bytes = screenShot.EncodeToPNG();
			string filename = ScreenShotName(resWidth, resHeight);
			File.WriteAllBytes(filename, bytes);
			VelleZo.Log(string.Format("Took screenshot to: {0}", filename));
			takeHiResShot = false;
		}
	}
}
