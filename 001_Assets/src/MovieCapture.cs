/*
 * Writes frames from startFrame to endFrame as numbered PNG files under renders\folder. Game time
 * advances by a fixed 1/frameRate step per frame, so the output does not depend on real speed.
 * Start picks one of two coroutines: one reads the screen into an ARGB32 texture and encodes it,
 * the other passes the file name to Unity's screenshot call.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class MovieCapture : MonoBehaviour
{
	public int startFrame;

	public string folder = "ScreenshotFolder";

	public int frameRate = 30;

	public int endFrame = 100;

	public bool captureWithAlpha = true;

	private string _realFolder;

	private void Awake()
	{
		Time.captureFramerate = frameRate;
		_realFolder = "renders\\" + folder;
		if(!Directory.Exists(_realFolder))
		{
			Directory.CreateDirectory(_realFolder);
		}
	}

	private void Start()
	{
		if(captureWithAlpha)
		{
			StartCoroutine(Capture());
		}
		else
		{
			StartCoroutine(CaptureNoAlpha());
		}
	}

	private IEnumerator Capture()
	{
		while(Time.frameCount >= startFrame && Time.frameCount <= endFrame)
		{
			// With the default folder at frame 7 this gives
			// renders\ScreenshotFolder\ScreenshotFolder_shot_0007.png, since D04 pads the frame
			// number to four digits.
			string name = string.Format("{0}\\{1}_shot_{2:D04}.png", _realFolder, folder, Time.frameCount);
			// Pixels are read only after the frame finishes rendering, so the finished image is
			// captured.
			yield return new WaitForEndOfFrame();
			Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
			tex.ReadPixels(new Rect(0.0f, 0.0f, Screen.width, Screen.height), 0, 0);
			tex.Apply();
			byte[] pngShot = tex.EncodeToPNG();
			Destroy( tex );
			File.WriteAllBytes( name, pngShot);
			VelleZo.Log( "Capturing frame " + Time.frameCount );
		}
	}

	private IEnumerator CaptureNoAlpha()
	{
		while(Time.frameCount >= startFrame && Time.frameCount <= endFrame)
		{
			string name = string.Format("{0}\\{1}_shot_{2:D04}.png", _realFolder, folder, Time.frameCount);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(name);
			VelleZo.Log( "Capturing frame " + Time.frameCount );
		}
	}
}
