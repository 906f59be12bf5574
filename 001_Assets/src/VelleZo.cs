/*
 * Static debug overlay and logging hub. HandleKeys turns keypad and page keys into shared state:
 * the debug line level, the text page index and priority, the page offset and the selected
 * screen-log channel; the Home key dumps each DEBUG_text's persistent page to a file. ScreenLog
 * fills per-title rolling message lists. Update, run once per frame, calls ScreenLogUpdate to
 * write an FPS and statistics line plus the selected channel's messages into the manager's debug
 * Text, then draws and expires persistent lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Random = UnityEngine.Random;
using System.Text;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
	 
public static class VelleZo
{
	/// <summary>
	/// Shown in the detailed FPS line and reset to false each time it is reported.
	/// </summary>
	public static bool ms_DidBlit = false;
    static string hr = "\n\n-------------------------------------------------------------------------------";

    /// <summary>
    /// Selects which DebugLineType layer is drawn; HandleKeys keeps it between 0 and Door
    /// (40), and 0 switches the overlay to the frame rate line only.
    /// </summary>
    public static int ms_DebugLevel = 40;
    /// <summary>
    /// PageUp raises it and PageDown lowers it; HandleKeys then clamps it to 0 through 100.
    /// </summary>
    public static int ms_DebugPageOffset = 0;

    /// <summary>
    /// Screen-log channels by title, each a rolling list of at most 20 lines; debugKey names the
    /// channel whose lines are shown.
    /// </summary>
    public static Dictionary<string, LinkedList<string>> m_DebugDictionarys = new Dictionary<string, LinkedList<string>>();
    public static string debugKey = "";
    /// <summary>
    /// Update draws these lines every frame until their remaining time drops below zero.
    /// </summary>
    static LinkedList<PersistentLine> m_Lines = new LinkedList<PersistentLine>();

    // How often the text should be updated. Greater means less often, slower performance.
    public static float updateInterval = 0.5f;
    // These are used to calculate the smoothed framerate during the update period
    static float accum = 0.0f;
    static int frames = 0;
    /// <summary>
    /// Starts at updateInterval and is reset to it each time an average is published.
    /// </summary>
    static float timeleft = updateInterval; // time left for current update
	static StringBuilder fpsString = new StringBuilder("",300);
    /// <summary>
    /// Message texts already seen by LogErrorOnce; only the key matters, and the stored value is
    /// always 1.
    /// </summary>
    public static Dictionary<string, int> m_ErrorsDone = new Dictionary<string, int>();


    /// <summary>
    /// Must run every frame, because GetKeyDown is only true on the frame a key goes down; it does
    /// nothing while debug is disabled.
    /// </summary>
    public static void HandleKeys()
    {
		if ( !DebugOptions.ms_DebugEnabled )
			return;
		
		if ( Input.GetKeyDown( KeyCode.KeypadMinus ) )
		{
			ms_DebugLevel--;
			// Dropping to level 0 blanks the text at once; after that ScreenLogUpdate shows only
			// the FPS line.
			if (ms_DebugLevel == 0)
			{
				Manager.GetDebugText().text = "";
			}
		}
		
		if ( Input.GetKeyDown( KeyCode.KeypadPlus ) )
		{
			ms_DebugLevel++;
		}

		if (Input.GetKeyDown(KeyCode.PageDown))
		{
			ms_DebugPageOffset--;
		}

		if (Input.GetKeyDown(KeyCode.PageUp))
		{
			ms_DebugPageOffset++;
		}

		if ( ms_DebugPageOffset > 100 )
			ms_DebugPageOffset = 100;
		if ( ms_DebugPageOffset < 0 )
			ms_DebugPageOffset = 0;

        if (Input.GetKeyDown(KeyCode.Home))
        {
            DEBUG_text[] texts = GameObject.FindObjectsOfType<DEBUG_text>();
            string log = "";
            // The file name carries the server flag, e.g. tempTrue.txt on a server, so host and
            // client dumps go to different files.
            string path = "temp" + NetworkServer.active + ".txt";
            // Writing an empty string first truncates any earlier dump before the per-object
            // sections are appended.
            File.WriteAllText(path, log);
            foreach (DEBUG_text d in texts)
            {
                Transform t = d.transform;
                // The IDs stay 0 when the object has no UID or no AIEntity component.
                int nid = 0;
                if (t.GetComponent<UID>() != null)
                {
                    nid = (int)t.GetComponent<UID>().GetNID();
                }
                int sid = 0;
                if (t.GetComponent<AIEntity>() != null)
                {
                    sid = t.GetComponent<AIEntity>().m_SquadID;
                }
                log += "*******************************\n";
                log += "name:" + t.name + " id:" + nid + " SquadID: " + sid + "\n";
                log += "*******************************\n";
                // Each section is a banner with the object's name, network ID and squad ID,
                // followed by that object's persistent page text.
                File.AppendAllText(path, log);
                log = DEBUG_text.GetTextFromPage(t, DebugPage.Persistent, true);
                File.AppendAllText(path, log);
                log = "";
            }
            System.Diagnostics.Process.Start("notepad++.exe", path + " -nosession");
        }

        // With Shift held, keypad divide and multiply change the text priority within 0 to 5;
        // without Shift they step the page index within -1 to 7.
        if (Input.GetKey(KeyCode.LeftShift)|| Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKeyDown(KeyCode.KeypadDivide))
            {
                DEBUG_text.ms_DebugTextPriority--;
            }

            if (Input.GetKeyDown(KeyCode.KeypadMultiply))
            {
                DEBUG_text.ms_DebugTextPriority++;
            }
            if (DEBUG_text.ms_DebugTextPriority < 0)
            {
                DEBUG_text.ms_DebugTextPriority = 0;
            }
            if (DEBUG_text.ms_DebugTextPriority > 5)
            {
                DEBUG_text.ms_DebugTextPriority = 5;
            }
        }
        else
        {
            if ( Input.GetKeyDown( KeyCode.KeypadDivide ) )
            {
                DEBUG_text.ms_CurrentPageIndex--;
            }
            if ( Input.GetKeyDown( KeyCode.KeypadMultiply ) )
            {
                DEBUG_text.ms_CurrentPageIndex++;
            }

            if (DEBUG_text.ms_CurrentPageIndex < -1)
            {
                DEBUG_text.ms_CurrentPageIndex = -1;
            }
            if (DEBUG_text.ms_CurrentPageIndex >= 8)
            {
                DEBUG_text.ms_CurrentPageIndex = 7;
            }
        }

        if (ms_DebugLevel < 0)
            ms_DebugLevel = 0;
		
		// Caps the level at the last category, Door (40).
		if ( ms_DebugLevel >= (int)DebugLineType.Door+1 )
			ms_DebugLevel = (int)DebugLineType.Door;

        // PageUp also moves debugKey to the channel after it in dictionary enumeration order.
        // Because old starts empty, an empty debugKey picks the first channel. With channels A, B,
        // C and debugKey B, old becomes A, then B, and C is picked. On the last channel nothing
        // changes.
        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            string old = "";
            foreach (KeyValuePair<string, LinkedList<string>> pair in m_DebugDictionarys)
            {
                if (old == debugKey)
                {
                    debugKey = pair.Key;
                    break;
                }
                else
                {
                    old = pair.Key;
                }
            }
        }
        // PageDown moves debugKey to the channel before it. On the first channel it picks the
        // initial empty string, which matches no channel, so ScreenLogUpdate falls back to the
        // first channel's lines with no tag marked green.
        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            string old = "";
            foreach (KeyValuePair<string, LinkedList<string>> pair in m_DebugDictionarys)
            {
                if (pair.Key == debugKey)
                {
                    debugKey = old;
                    break;
                }
                else
                {
                    old = pair.Key;
                }

            }
        }
    }

    public static void DrawArrow( Vector3 p0, Quaternion _q, float len, Color _col, DebugLineType _lvl )
	{
	}

	public static void DrawArrow( Vector3 p0, Vector3 p1 )
	{
		DrawArrow( p0, p1, Color.white );
	}

	public static void DrawArrow( Vector3 p0, Vector3 p1, Color _col, DebugLineType _lvl = DebugLineType.NONE )
	{
	}
	
	public static void DrawLineP( Vector3 _from, Vector3 _to, Color _col, DebugLineType _lvl, float _time = 0f)
	{
	}
	
	
	public static void DrawSphereP( Vector3 _from, float _radius, Color _col, DebugLineType _lvl, float _time)
	{
	}


	public static void DrawCircleP( Vector3 _from, float _radius, Color _col, DebugLineType _lvl, float _time, bool _shrink = false)
	{
	}



	/// <summary>
	/// Draws red, green and blue lines of length _len along the transform's right, up and forward
	/// axes, but only when the debug level equals this layer exactly.
	/// </summary>
	public static void DrawTransform( Transform _trans, float _len, DebugLineType _layer )
	{
		if ( DebugOptions.ms_DebugEnabled )
			if (ms_DebugLevel == (int)_layer)			
		{
			DrawLine(_trans.position, _trans.position+_trans.right*_len, Color.red, _layer);
			DrawLine(_trans.position, _trans.position+_trans.up*_len, Color.green, _layer);
			DrawLine(_trans.position, _trans.position+_trans.forward*_len, Color.blue, _layer);
		}		
	}
	
	
	public static void DrawLine(Vector3 _from, Vector3 _to)
	{
		DrawLine(_from, _to, Color.white);
	}

	public static void DrawLine(Vector3 _from, Vector3 _to, Color _col, DebugLineType _lvl = DebugLineType.NONE )
	{
	}


	public static void DrawGizmoLine(Vector3 _from, Vector3 _to, Color _col, DebugLineType _lvl = DebugLineType.NONE )
	{
	}

	public static void DrawGizmoLineAlways(Vector3 _from, Vector3 _to, Color _col)
	{
	}

	
	public static void Log(object message) 
	{
	}
	
	/// <summary>
	/// Above level 4 the text also goes to Log(object). Whenever debug is on, it is added to the
	/// transform's persistent page with the seconds since level load in front, e.g. "12.5 : msg".
	/// </summary>
	public static void Log(Transform _t, string _str)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            if (ms_DebugLevel > 4)
            {
                Log(_str);
            }

            DEBUG_text.SetText(DebugPage.Persistent, _t, Time.timeSinceLevelLoad + " : " + _str, false, 0);
        }
        

    }

	// deprecated - just use Log
	public static void Log(object message, UnityEngine.Object context) 
	{
	}
	
	// deprecated - just use Log
	public static void Log(object message, UnityEngine.Object context, int _lvl) 
	{
	}

	/// <summary>
	/// Sends the message to the SQL message log with the flag set, then to the console as an error,
	/// using go as the context when it is given.
	/// </summary>
	public static void LogErrorSQL( string message, UnityEngine.GameObject go = null )
	{
		Manager.SQLMessageLog("Log", "sqlException:" + message,true);
		if (go !=null)
			Debug.LogError("sqlException:" + message, go);
		else
			Debug.LogError("sqlException:" + message);
	}

	/// <summary>
	/// Follows the same path as LogErrorSQL, but with the flag cleared and a plain console log.
	/// </summary>
	public static void LogSQL(string message, UnityEngine.GameObject go = null)
	{
		Manager.SQLMessageLog("Log", "sql:" + message, false);
		if (go != null)
			Debug.Log("sql:" + message, go);
		else
			Debug.Log("sql:" + message);
	}
	
	/// <summary>
	/// Logs to the console whatever the debug setting.
	/// </summary>
	public static void Critical( object message )
	{
		UnityEngine.Debug.LogError( message );
	}

	public static void LogError( object message ) 
	{
	}

	public static void LogError( object message, UnityEngine.Object context ) 
	{
	}

	// records each message so it is only handled once
	public static void LogErrorOnce( object message, UnityEngine.Object context ) 
	{
		// While debug is off nothing is recorded, so a message first seen then can still be
		// handled later.
		if ( !DebugOptions.ms_DebugEnabled )
			return;

		string str;
		
		str = message.ToString();
		// Messages are keyed by their ToString text, so different objects with the same text count
		// as one.
		if ( m_ErrorsDone.ContainsKey(str) )
		{
			return;
		}
		m_ErrorsDone[str]=1;
	}

	
	public static void LogWarning( object message ) 
	{
	}

	
	public static void LogWarning( object message, UnityEngine.Object context ) 
	{
	}
	
	/// <summary>
	/// Creates the channel on first use, appends the line and drops the oldest once more than 20
	/// are held. ScreenLogUpdate clears a channel after showing it, so each line appears at most
	/// once.
	/// </summary>
	public static void ScreenLog(string title, string str)
	{
		if ( DebugOptions.ms_DebugEnabled )
		{
			if ( !m_DebugDictionarys.ContainsKey(title) )
				m_DebugDictionarys[title] = new LinkedList<string>();
			
			m_DebugDictionarys[title].AddLast (str);
			
			if ( m_DebugDictionarys[title].Count > 20)
			{
				m_DebugDictionarys[title].RemoveFirst();
			}
		}												
	}

    /// <summary>
    /// Refreshes the overlay text first, then runs the cover debug view, then draws every
    /// persistent line and counts its time down.
    /// </summary>
    public static void Update()
	{
		ScreenLogUpdate();

		if ( DebugOptions.ms_DebugEnabled )
			CoverManager.DebugInGame();

		List<PersistentLine> removeList = new List<PersistentLine>();
		foreach (  PersistentLine line in m_Lines )
		{
			line.Draw();
			
			line.m_Time -= Time.deltaTime;
			
			// A line is still drawn on the frame its time goes negative and is removed afterwards,
			// e.g. 0.02 s left at 0.016 s per frame gives two more draws. Removal waits for a
			// second loop because a LinkedList cannot change during foreach.
			if ( line.m_Time < 0 )
			{
				removeList.Add(line);
			}
		}

		foreach (PersistentLine r in removeList)
			m_Lines.Remove(r);
	}
	
	
	static void updateFPSString()
    {

        // With the FPS display off, the string is reset on every call to a padded version label,
        // or left empty when the report-bug buttons are hidden; no averaging happens.
        if (!DebugOptions.GetUser().m_ShowFPS)
		{
			fpsString.Length = 0;
			if ( !DebugOptions.Get().m_HideReportBugButtons )
				fpsString.AppendFormat("{0} {1}", "                                                        ", Manager.VersionString);
			return;
		}
            
        // Measure average frames per second
			
        timeleft -= Time.deltaTime;
		// Time.deltaTime is already scaled by timeScale, so timeScale/deltaTime is the unscaled
		// frame rate of this frame.
		accum += Time.timeScale/Time.deltaTime;
        frames++;
        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
			fpsString.Length = 0;
			// Averages the per-frame rates over the interval, e.g. 30 frames at 60 fps give 60,
			// shown green as "60.00 FPS16.667 ms"; below 10 is red and below 30 yellow.
			float fps = accum / frames;
			if ( fps < 10 )
				fpsString.Append("<color=red>");
			else if ( fps < 30 )
				fpsString.Append("<color=yellow>");
			else
				fpsString.Append("<color=green>");
			
            fpsString.AppendFormat("{0:F2} FPS", fps);
            fpsString.AppendFormat("{0:F3} ms", 1000f/fps);


			if ( Manager.GetNetworkManager().IsMultiplayerServer() )
			{
				 fpsString.AppendFormat(" Outgoing: {0} BPS", Manager.GetNetworkManager().OutgoingBps);
			}


			fpsString.Append("</color>");


			// Between intervals fpsString keeps the last published text.
			timeleft = updateInterval;
			accum = 0.0f;
            frames = 0;
            
            // Detail is added only when an interval ends and comes after the closing color tag, so
            // it is uncolored.
            if (DebugOptions.GetUser().m_ShowFPSDetail)
            {
				fpsString.AppendFormat("Build: {0} {1} BLIT:{2}", Manager.ptr.m_BuildDate.Date, Manager.VersionString,ms_DidBlit);
				ms_DidBlit = false;

				fpsString.Append( Manager.GetCamera().m_target);
				

				if ( AIWorld.Get() != null )
				{ 
					if (FakeCiv.ms_Manager != null)
						fpsString.AppendFormat(" Civs:{5}ms {0} {4} /n fk {1} jb {2} jobs: {3}",
						                               AIWorld.Get().GetGroupCount(GroupID.Civs),
						                               FakeCiv.ms_Manager.m_FakeCivs.Count,
						                               FakeCiv.ms_Manager.m_FakeJobCivs.Count,
						                               FakeCiv.ms_Manager.m_RealJobCivs,
						                               FakeCiv.ms_Manager.m_RealCivs,
							FakeCivManager.ms_UpdateTime);

					else
						fpsString.AppendFormat(" Civs: {0}  jobs: {1}", AIWorld.Get().GetGroupCount(GroupID.Civs),StateDoJob.ms_Count);
					if (FakeCiv.ms_Manager != null)
						fpsString.AppendFormat(" C/P/Ru/Et: {0}/{3}/{4}/{5} fSquads {1} real {2} ", AIWorld.Get().GetGroupCountNoTurret(GroupID.Corporate),
											FakeCiv.ms_Manager.m_FakeEnemies.Count,
											FakeCiv.ms_Manager.m_RealJobEnemies, AIWorld.Get().GetGroupCountNoTurret(GroupID.Police), AIWorld.Get().GetGroupCountNoTurret(GroupID.Russian), AIWorld.Get().GetGroupCountNoTurret(GroupID.Eternals));
					fpsString.AppendFormat(" Res: {0}", AIWorld.Get().GetGroupCount(GroupID.Resistance));
					fpsString.AppendFormat(" Cars: {0} parked :{1} cctv {2}", AIWorld.Get().GetGroupCount(GroupID.Vehicle),
						AIWorld.Get().m_ParkedCount,Manager.GetProgressionManager().GetCameraDistrictCount());

					fpsString.AppendFormat("\n cctv red {0} ind {1} cbd {2} grid {3} stealth {4}", 
										   Manager.GetProgressionManager().GetCameraDistrictCount(District.RedLight),
						                   Manager.GetProgressionManager().GetCameraDistrictCount(District.Industrial),
						                   Manager.GetProgressionManager().GetCameraDistrictCount(District.CBD),
						                   Manager.GetProgressionManager().GetCameraDistrictCount(District.Grid),
						Manager.GetProgressionManager().m_EnemiesKilledWithoutBeingSeen);

					fpsString.AppendFormat("  killed red {0} ind {1} cbd {2} grid {3}", 
						Manager.GetProgressionManager().GetKilledDistrictCount(District.RedLight),
						Manager.GetProgressionManager().GetKilledDistrictCount(District.Industrial),
						Manager.GetProgressionManager().GetKilledDistrictCount(District.CBD),
						Manager.GetProgressionManager().GetKilledDistrictCount(District.Grid)
					);

					fpsString.AppendFormat(Manager.GetAchievements().GetDebug());

				}

				if ( RenderBubble.Get() != null)
					RenderBubble.Get().GetInfo( ref fpsString);
				
				if ( AIWorld.Get() != null )
					fpsString.AppendFormat(" RB count: {0}",AIWorld.Get().m_RBCount);


				// Shifting by 20 turns bytes into whole megabytes, e.g. 1,610,612,736 bytes gives
				// 1536.
				uint mem = Profiler.GetTotalAllocatedMemory() >> 20;
				fpsString.AppendFormat(" MemUsed: {0} Meg CU: {1} ", mem, ProfileEndAll.m_ComponentUpdate);
				fpsString.Append (CallbackManager.GetStats());
				fpsString.Append("queued load:(" + MeshRenderStream.ms_LoadingCount + " sm: "+ MeshRenderStream.ms_LoadingSmallCount+") loaded :(" + MeshRenderStream.ms_Loaded + " sm:"+ MeshRenderStream.ms_LoadedSmall +") enabled stream: " + (RenderBubble.Get() != null ? RenderBubble.Get().m_REnabledStreaming.Count : 0) + " delayed:("+ MeshRenderStream.ms_LoadingDelayedCount + " sm: "+ MeshRenderStream.ms_LoadingDelayedSmallCount + ")");

			}

		}

	}
	
	/// <summary>
	/// Builds the overlay from the FPS line, then, with debug on, the names of the current text
	/// page and line layer, then one tag per channel, green for debugKey and red for the others.
	/// </summary>
	public static void ScreenLogUpdate()
    {
        updateFPSString();
        string output = fpsString.ToString();

        if (DebugOptions.ms_DebugEnabled)
		{
			output += "\n debugTextPage: " + (DebugPage)DEBUG_text.ms_CurrentPageIndex + "  debugLinesPage: " + (DebugLineType)ms_DebugLevel + "\n";
		}
        else
        {
            output += "\n";
        }
		
		LinkedList<string> list = null;		

		foreach (KeyValuePair<string, LinkedList<string>> pair in m_DebugDictionarys)
		{
			if ( pair.Key  == debugKey )
			{
				list = pair.Value;
				output += "<color=#00ff00><" + pair.Key + "></color>";
			}
			else
			{
				output += "<color=#ff0000><" + pair.Key + "></color>";
			}
		}

		// With no channel selected, the first channel in enumeration order is shown.
		if (list == null)
		{
			foreach (KeyValuePair<string, LinkedList<string>> pair in m_DebugDictionarys)
			{
				list = pair.Value;
				break;
			}
		}
		
		if ( ms_DebugLevel > 0 )
		{
			UnityEngine.UI.Text text = Manager.GetDebugText();
			
			if ( text == null )
				return;
			
			text.enabled = true;
			text.text	= output + '\n';

			if ( list != null )
			foreach (string str in list)
			{
				text.text += (str+'\n');
			}

			if (list!=null)
			{
				// Shown lines are cleared so they appear only once; the other channels keep
				// collecting up to 20 lines.
				list.Clear();
			}

		}
		else
		{
            // At level 0 only the FPS line is shown and no channel is cleared.
            if (Manager.GetDebugText())
				Manager.GetDebugText().text = fpsString.ToString()+ '\n';

		}
	}

	public static void DrawSphere( Vector3 _pos, float _radius, Color _col, DebugLineType _lvl = DebugLineType.NONE)
	{
	}

    public static void DrawCircle(Vector3 center, float radius, Color _col, DebugLineType _lvl = DebugLineType.NONE)
    {
    }

    public static void DrawCircleAlways(Vector3 center, float radius, Color _col, DebugLineType _lvl = DebugLineType.NONE)
    {
    }

    public static void DrawGizmoCircle(Vector3 center, float radius)
    {
    }
}
