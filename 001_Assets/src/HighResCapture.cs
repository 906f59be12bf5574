/*
 * Saves every frame as a numbered PNG into a fresh folder at a fixed capture frame rate and stops
 * after a set count; a negative count captures without limit and zero captures nothing.
 */
using UnityEngine;
using System.IO;

public class HighResCapture : MonoBehaviour
{
	public string folder = "ScreenshotFolder";
	public int frameRate = 30;
	
	public int m_multiplier = 0;
	public int m_frames_to_render =10;
	
	int m_frames_rendered =0;
	
	private string realFolder = "";
	
	void Start () {
		m_multiplier = Mathf.Max (m_multiplier, 0);
		Time.captureFramerate = frameRate;
		realFolder = folder;
		// Tries folder, then folder1, folder2 and so on until a name is unused.
		int counter = 1;
		while (Directory.Exists(realFolder)) 
		{
			realFolder = folder + counter;
			counter++;
		}
		Directory.CreateDirectory(realFolder);
	}
	
	void Update () 
	{
		if ( m_frames_rendered < m_frames_to_render || m_frames_to_render <0)
		{
		string name = string.Format("{0}/{1:D04}.png",  realFolder, Time.frameCount);
			Application.CaptureScreenshot (name, m_multiplier);
			if ( m_frames_to_render >0)
				m_frames_rendered++;
		}
	}
}
