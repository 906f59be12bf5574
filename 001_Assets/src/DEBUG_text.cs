/*
 * Keeps per-object debug text on screen. Static calls log timestamped lines into one of several
 * pages attached to a Transform, and each frame the selected page is drawn as a label at that
 * object's viewport position. GetDebugText lazily adds the DEBUG_text component to the object,
 * plus a separate GUIText object under Manager.ptr. Most calls go through GetDebugText or
 * GetComponent. Update renders the page chosen by the shared ms_CurrentPageIndex, then empties
 * every page except index 4, so most pages show only lines logged since the previous Update. Most
 * calls do nothing unless DebugOptions.ms_DebugEnabled is set and Application.isPlaying is true.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

/// <summary>
/// Bounded queue of (text, level) pairs. Each level is compared against VelleZo.ms_DebugLevel when
/// the page is read, so filtering happens on output, not on insertion.
/// </summary>
public class TextPage
{
   /// <summary>
   /// Set only for the persistent page; it makes AddLine ignore input while time is frozen.
   /// </summary>
   public bool m_Persistent;
   public Queue<Pair<string,int>> m_Lines = new Queue<Pair<string,int>>();

   public TextPage()
   {
      m_Persistent = false;
   }

   public bool IsEmpty()
   {
      return m_Lines.Count == 0;
   }

   public void Clear()
   {
      m_Lines.Clear();
   }

   public void AddLine(string line, int _lvl)
   {
      // While Time.deltaTime is zero, a persistent page accepts nothing, but other pages still
      // record.
      if(m_Persistent && Time.deltaTime == 0.0f)
      {
         //update is frozen.
         return;
      }
      
      m_Lines.Enqueue(new Pair<string,int>(line, _lvl));
      
      // Caps the queue at 1500 lines by dropping the oldest line when the 1501st arrives.
      if(m_Lines.Count > 1500)
      {
         m_Lines.Dequeue();
      }
   }

   /// <summary>
   /// Drains the whole queue, so lines above the current debug level are discarded as well, not
   /// kept for later.
   /// </summary>
   public string Extract()
   {
      string result = string.Empty;

      while(m_Lines.Count > 0)
      {
         Pair<string, int> temp = m_Lines.Dequeue();

         if(VelleZo.ms_DebugLevel >= temp.B)
         {
            result += temp.A;
         }
      }

      return result;
   }

   /// <summary>
   /// Builds display text without consuming the queue. Non-full mode shows a window of up to 20
   /// lines, and full mode shows every line that passes the level filter.
   /// </summary>
   public string ToString(bool _full = false)
   {
      // Cache the current linecount
      int lineCount = 0;

      // Create a list to store the lines up to the 
      // number of lines in the queue
      List<string> list = new List<string>();
      int lines = 20;
      int count = 0;

      // For each line in the queue we add it to the list
      // if its level is within the current debug level
      foreach (Pair<string, int> temp in m_Lines)
      {
         if (VelleZo.ms_DebugLevel >= temp.B)
         {
            lineCount++;
            list.Add(temp.A);
            // Total characters plus one per line, used only as the StringBuilder capacity.
            count += temp.A.Length + 1;
         }
      }

      // Decide if we're going to do a full page dump
      if (_full)
      {
         lines = lineCount;
      }

      // StartLineIndex is the point at which we start reading the list;
      // the page offset moves it further back when not doing a full dump
      int startLineIndex = lineCount - lines - (lines - 1) * (_full ? 0 : VelleZo.ms_DebugPageOffset);
      
      if(startLineIndex < 0)
      {
         startLineIndex = 0;
      }

      // We make a new string builder and preallocate it
      StringBuilder sb = new StringBuilder(count);

      // Starting at startLineIndex we add up to 'lines' lines
      // or until we hit the end of the list
      for (int i = 0; i < lines && startLineIndex < lineCount; i++)
      {
         // Stops early when the window runs past the last line, so short pages return fewer lines.
         sb.Append(list[startLineIndex]);
         startLineIndex++;
      }

      // Return that extreme string
      return sb.ToString();
   }
}

/// <summary>
/// Lives on the logged object itself; the on-screen label is a separate GameObject that it owns and
/// positions.
/// </summary>
public class DEBUG_text : MonoBehaviour
{
   /// <summary>
   /// Indexed by (int)DebugPage, so page values must fall in 0..7; entries stay null until first
   /// written.
   /// </summary>
   private TextPage[] m_Pages = new TextPage[8];

   /// <summary>
   /// -1 means no page is selected and labels are blanked; any other value indexes m_Pages for
   /// every instance.
   /// </summary>
   [HideInInspector]
   public static int ms_CurrentPageIndex = -1;

   private string m_PreviousText = null;

   private GUIText m_GUIText;

   /// <summary>
   /// The label shows only when this is at or below the shared ms_DebugTextPriority, unless Update
   /// finds an overriding owner component.
   /// </summary>
   private int m_DebugTextPriority = 0;

   [HideInInspector] 
   public static int ms_DebugTextPriority = 0; 

   public Transform m_Owner = null;

   public bool m_Active = false;

   /// <summary>
   /// Last timestamp and its formatted prefix, shared by all instances, so lines logged at the same
   /// DateTime.Now value reuse one string.
   /// </summary>
   private static DateTime cacheTimeNow = new DateTime();

   private static string cacheNow = string.Empty;


   /// <summary>
   /// Only this path assigns m_GUIText; a DEBUG_text added any other way has no label, and its
   /// Update returns immediately.
   /// </summary>
   public static DEBUG_text GetDebugText(Transform t)
   {
      DEBUG_text debugText = t.gameObject.GetComponent<DEBUG_text>();

      if (debugText == null)
      {
         debugText = t.gameObject.AddComponent(typeof(DEBUG_text)) as DEBUG_text;

         GameObject go = new GameObject("debug_link_text__" + t.name);
         // The label is parented to Manager.ptr, not to t, so it outlives the owner unless
         // OnDestroy removes it.
         go.transform.parent = Manager.ptr.transform;

         debugText.m_GUIText = go.AddComponent(typeof(GUIText)) as GUIText;
         debugText.m_GUIText.text = string.Empty;
         debugText.m_GUIText.fontSize = 10;
         debugText.m_GUIText.material.color = Color.white;
         debugText.m_Owner = t;
      }

      return debugText;
   }

   public static void SetText(Transform t, string str, bool _force=false)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return;
      }

      if (!Application.isPlaying)
      {
         return;
      }

      // Logs to the General page at level 0.
      SetText(DebugPage.General, t, str, _force,0);
   }

   public static void ClearText(DebugPage dp, Transform t)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return;
      }

      if (!Application.isPlaying)
      {
         return;
      }

      DEBUG_text debugText = GetDebugText(t);

      // Clearing a page that was never written does nothing; the page is not created.
      if (debugText.m_Pages[(int)dp] != null)
      {
         debugText.m_Pages[(int)dp].Clear();
      }
   }

   public static void SetText(DebugPage dp, Transform t, string str, bool _force=false, int _lvl=0)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return;
      }

      if(!Application.isPlaying)
      {
         return;
      }

      DEBUG_text debugText = GetDebugText(t);

      if (debugText.m_Pages[(int)dp] == null)
      {
         debugText.m_Pages[(int)dp] = new TextPage();

         // Only the persistent page gets the freeze behaviour in TextPage.AddLine.
         if (dp == DebugPage.Persistent)
         {
            debugText.m_Pages[(int)dp].m_Persistent = true;
         }
      }

      DateTime now = DateTime.Now;

      StringBuilder sb = new StringBuilder(256);

      // Formats H:M:S:ms plus a tab, unpadded, so 9:05:03.042 becomes 9:5:3:42. cacheNow is saved
      // before str is appended, so it holds only the prefix.
      if (cacheTimeNow != now)
      {
         sb.Append(now.Hour.ToString());
         sb.Append(":");
         sb.Append(now.Minute.ToString());
         sb.Append(":");
         sb.Append(now.Second.ToString());
         sb.Append(":");
         sb.Append(now.Millisecond.ToString());
         sb.Append("\t");
         cacheTimeNow = now;
         cacheNow = sb.ToString();
         sb.Append(str);
         sb.Append("\n");
      }
      else
      {
         sb.Append(cacheNow);
         sb.Append(str);
         sb.Append("\n");
      }

      debugText.m_Pages[(int)dp].AddLine(sb.ToString(), _lvl);

      // Logging re-enables a label hidden by ClearText(Transform).
      if (debugText.m_GUIText != null)
      {
         debugText.m_GUIText.enabled = true;
      }
   }

   public static string GetText(Transform t)
   {
      if (!Application.isPlaying)
      {
         return string.Empty;
      }

      DEBUG_text debugText = t.gameObject.GetComponent<DEBUG_text>();

      if (debugText != null)
      {
         // Returns whatever Update last put on the label, not the page contents.
         return debugText.m_GUIText.text;
      }
      else
      {
         return String.Empty;
      }
   }

   public static string GetTextFromPage(Transform t, DebugPage _page, bool _full = false)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return string.Empty;
      }

      if (!Application.isPlaying)
      {
         return string.Empty;
      }

      DEBUG_text debugText = t.gameObject.GetComponent<DEBUG_text>();

      // A negative page, including an ms_CurrentPageIndex of -1 passed through
      // GetTextFromCurrentPage, returns empty. A page that was never written returns a marker
      // naming it.
      if(debugText != null && (int)_page >= 0)
      {
         if(debugText.m_Pages[(int)_page] == null)
         {
            return "null page:" + _page;
         }

         return debugText.m_Pages[(int)_page].ToString(_full);
      }

      return string.Empty;
   }

   public static string GetTextFromCurrentPage(Transform t)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return string.Empty;
      }

      return GetTextFromPage(t, (DebugPage)ms_CurrentPageIndex);
   }

   public static void ClearText(Transform t)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return;
      }

      if (!Application.isPlaying)
      {
         return;
      }

      DEBUG_text debugText = GetDebugText(t);
      debugText.Clear();
      debugText.m_GUIText.enabled = false;
   }

   public static void SetDebugTextPriority(Transform t, int _pri)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return;
      }

      if (!Application.isPlaying)
      {
         return;
      }

      DEBUG_text debugText = GetDebugText(t);
      debugText.m_DebugTextPriority = _pri;
   }

   public static void SetDebugTextColor(Transform t, Color _col)
   {
      if (!DebugOptions.ms_DebugEnabled)
      {
         return;
      }

      if (!Application.isPlaying)
      {
         return;
      }

      DEBUG_text gt = GetDebugText(t);
      gt.m_GUIText.material.color = _col;
   }
   
   /// <summary>
   /// Called at the end of every Update, so pages other than index 4 hold only lines added since
   /// the last render.
   /// </summary>
   void Clear()
   {
      for (int i = 0; i < m_Pages.Length; i++ )
      {
         if(m_Pages[i] != null)
         {
            // the persistent page keeps its lines
            if(i != 4)
            {
               m_Pages[i].Clear();
            }
         }
      }
   }

   void Update()
   {
      m_Active = false;

      if(m_GUIText == null)
         return;

      bool ignorePri = false;

      // Owners that are a selected AIEntity, a Compound or a TrafficNode bypass the priority
      // check.
      if(m_Owner != null && m_Owner.GetComponent<AIEntity>() != null && m_Owner.GetComponent<AIEntity>().CurrentlySelected())
      {
         ignorePri = true;
      }

      if(m_Owner.GetComponent<Compound>())
      {
         ignorePri = true;
      }

      if(m_Owner.GetComponent<TrafficNode>())
      {
         ignorePri = true;
      }

      bool shown = false;
      
      if ((ignorePri) || (m_DebugTextPriority <= ms_DebugTextPriority))
      {
         if (ms_CurrentPageIndex != -1 && m_GUIText != null )
         {
            // Proceeds when there is either a page to render or leftover text to wipe.
            if(m_Pages[ms_CurrentPageIndex] != null || m_GUIText.text != string.Empty)
            {
               if (m_Pages[ms_CurrentPageIndex] != null)
               {
                  m_GUIText.text = m_Pages[ms_CurrentPageIndex].ToString();
                  m_Active = true;
               }
               else
               {
                  m_GUIText.text = string.Empty;
               }

               // Converts this object's world position to viewport coordinates each frame, so the
               // label follows it.
               m_GUIText.transform.position = sCamera.main.WorldToViewportPoint(transform.position);
               
               // Owners that bypass priority get their text set, but their label is disabled.
               if (ignorePri)
               {
                  m_GUIText.enabled = false;
               }
               else
               {
                  m_GUIText.enabled = true;
               }

               shown = true;
            }
         }
      }

      // Blanks the label when nothing was drawn because no page is selected or the priority is too
      // high; other cases where nothing was drawn leave the text unchanged.
      if (!shown && (ms_CurrentPageIndex == -1 || m_DebugTextPriority > ms_DebugTextPriority))
      {
         m_GUIText.text = string.Empty;
      }

      Clear(); 
   }
   
   void OnDestroy()
   {
      // The label lives outside this object's hierarchy, so it is removed here.
      if(m_GUIText != null)
         Manager.Destroy(m_GUIText.gameObject);
   }

   void OnDisable()
   {
      
   }

}
