/*
 * Drives a console-style text window. Start queues the intro text in m_AddLines. Each Update,
 * FakeText moves that text character by character into m_Lines at a rising speed, and Resize shows
 * the last lines that fit in m_Text, followed by a prompt built from m_Handler.m_User. HandleKeys
 * reads raw input each frame into m_InputFieldsOutputText and blinks a "_" cursor. OnSubmit echoes
 * the entry and queues the handler's reply lines for typing. Minimise starts either a shrink or an
 * expand animation, and Update runs it a frame at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.ui;


public class TextInputEvent : MonoBehaviour 
{
	public InputField m_InputField;									// input component of input window
	[Tooltip("The Text object we want to pass our entered text to for display purposes as we type")]
	public Text m_InputFieldsOutputText;                            // echoed text just above or on input component

    [Tooltip("When this gameObject has focus such as an entire window then pass key presses to this input")]
	public GameObject m_HandleKeysWhenHasFocus;
	public RectTransform m_ParentPanel;
	public Text m_Text;
	public ChatInput5L m_Handler;

	/// <summary>
	/// While either of these flags is set, Minimise ignores calls, so one animation must finish
	/// before the next can begin.
	/// </summary>
	private bool m_Shrink;
	private bool m_Expand;
	private bool m_Minimised;

	/// <summary>
	/// m_Lines holds the lines already shown, and its last entry is the line being typed.
	/// m_AddLines is the pending queue, and its head is used up from the front.
	/// </summary>
	private List<string>m_Lines = new List<string>();
	private List<string>m_AddLines = new List<string>();

	public float m_MinimizedHeight = 20f;
	public float m_MinimizedWidth = 50f;
	public float m_MinimizedYPos = -480f;
	public float m_OffsetForInputLine;
	private Vector2 m_WantPos;
	private Rect m_WantRect;
	private string m_UserName;
	private string m_Password;

	/// <summary>
	/// Speed is in characters per second. FakeText multiplies it by 1.05 each frame while it is
	/// under 10000, and OnSubmit sets it back to 160.
	/// </summary>
	private float m_FakeTextSpeed = 160f;
	private float m_Time;
	private float m_CharTime;
	private bool m_AddedCursor;

	private string fakeText = (
		"  Ethernet adapter VMbobware Network Adapter VMbobnet8:\n" +
		"   Connection-specific DNS Suffix  . : \n" +
		"   Description . . . . . . . . . . . : VMwetware Virtual Ethernet Adapter for VMwetnet8\n" +
		"   Physical Address. . . . . . . . . : 89-11-20-56-d0-b0-b0-08\n" +
		"   DHCP Enabled. . . . . . . . . . . : No\n" +
		"   Autoconfiguration Enabled . . . . : Yes\n" +
		"   IPv7 Address. . . . . . . . . . . : 192.0.0.0.0.168.92.1(Preferred) \n" +
		"   Subnet Mask . . . . . . . . . . . : *.255.255.255.0\n" +
		"  Secured Connection Active>>>>\n" +
		"\n" +
		"help or login.\n");

	private bool m_FakeTextInProgress;

	// Use this for initialization
	void Start () 
	{
		m_ParentPanel.sizeDelta -= new Vector2 (0.01f, 0.01f);	// moves render
        
		m_FakeTextInProgress = true;

        // The text ends in "\n", so Split leaves a trailing empty entry. FakeText drops empty
        // entries without adding a line.
        string[] lines = fakeText.Split('\n');

        foreach(string line in lines)
        {
            m_AddLines.Add(line);
        }

        Resize();
    }
	
	public void Minimise()
	{
		if (m_Shrink==false && m_Expand==false)
		{
			if (m_Minimised)
			{
				m_Expand = true;
			}
			else
			{
				m_Shrink = true;

				m_MinimizedYPos = -480f;

				// The width shrinks in proportion to the height. For an 800 by 400 panel the ratio
				// is 2, so the width loses 2400 per second while the height loses 1200.
				m_Ratio = m_ParentPanel.rect.width / m_ParentPanel.rect.height;
				// The position and size are saved here so that the expand animation can grow back
				// to them.
				m_WantPos = m_ParentPanel.anchoredPosition;
				m_WantRect = m_ParentPanel.rect;
			}
		}
			
	}

	private float m_Ratio;
	// Update is called once per frame
	void Update () 
	{
		if (m_FakeTextInProgress)
		{
			FakeText ();
		}


		HandleKeys ();


		if (m_Shrink)
		{
			if (m_ParentPanel.rect.height >=m_MinimizedHeight)
			{
				m_ParentPanel.sizeDelta -= new Vector2 (0f, 1200*Time.deltaTime); 
			}
			if (m_ParentPanel.rect.width >=m_MinimizedWidth)
			{
				m_ParentPanel.sizeDelta -= new Vector2 (1200*Time.deltaTime*m_Ratio, 0f); 
			}
			Debug.Log (" rect " + m_ParentPanel.rect + " anchor " + m_ParentPanel.anchoredPosition);

			// The panel moves left at 300 per second until x is at most 10, and up until y reaches
			// m_MinimizedYPos.
			if (m_ParentPanel.anchoredPosition.x > 10f)
			{
				m_ParentPanel.anchoredPosition -= new Vector2 (300 * Time.deltaTime, 0f);
			}

			if (m_ParentPanel.anchoredPosition.y < m_MinimizedYPos)
			{
				m_ParentPanel.anchoredPosition += new Vector2 (0f, 300 * Time.deltaTime);
			}

			// Both dimensions must be under the limits before the panel counts as minimised;
			// each dimension stops shrinking at its own limit.
			if (m_ParentPanel.rect.height < m_MinimizedHeight && m_ParentPanel.rect.width < m_MinimizedWidth)
			{
				m_Shrink = false;
				m_Minimised = true;
			}
		}
		else if (m_Expand)
		{
			// Expanding grows each axis at 1200 per second with no ratio. It ends once the size is
			// reached, whether or not the position has caught up.
			if (m_ParentPanel.rect.height < m_WantRect.height)
			{
				m_ParentPanel.sizeDelta += new Vector2 (0f, 1200*Time.deltaTime);
			}
			if (m_ParentPanel.rect.width < m_WantRect.width)
			{
				m_ParentPanel.sizeDelta += new Vector2 (1200*Time.deltaTime, 0f); 

			}
			Debug.Log ("EXPAND rect " + m_ParentPanel.rect + " anchor " + m_ParentPanel.anchoredPosition);

			if (m_ParentPanel.anchoredPosition.x < m_WantPos.x)
			{
				m_ParentPanel.anchoredPosition += new Vector2 (1200 * Time.deltaTime, 0f);
			}

			if (m_ParentPanel.anchoredPosition.y > m_WantPos.y)
			{
				m_ParentPanel.anchoredPosition -= new Vector2 (0f, 1200 * Time.deltaTime);
			}

			if (m_ParentPanel.rect.height >= m_WantRect.height && m_ParentPanel.rect.width >= m_WantRect.width)
			{
				m_Expand = false;
				m_Minimised = false;
			}
		}



	}

	private void FakeText()
	{
        if (m_AddLines.Count == 0)
        {
            return;
        }

        if(m_Lines.Count==0)
        {
            m_Lines.Add(string.Empty);
        }

        if(m_AddLines[0].Length==0)
        {
            m_AddLines.RemoveAt(0);
            return;
        }

		// m_CharTime keeps the fractional characters between frames. At speed 160 and a 0.02 s
		// frame it reaches 3.2, so 3 characters are written and 0.2 is carried.
		m_CharTime += Time.deltaTime * m_FakeTextSpeed;
        if(m_FakeTextSpeed<100*100)
        {
            m_FakeTextSpeed *= 1.05f;    // to speed up in time.
        }

		int charCount = (int)m_CharTime;
		if (charCount > 0)
		{

			m_CharTime -= charCount;

			charCount = Mathf.Min (charCount, m_AddLines [0].Length);

			m_Lines [m_Lines.Count-1] = m_Lines [m_Lines.Count-1] + m_AddLines[0].Substring (0,charCount);

			m_AddLines [0] = m_AddLines [0].Substring (charCount, m_AddLines [0].Length - charCount);

            // When the head of the queue is used up, a new empty display line starts. On the next
            // frame the empty head is removed.
            if(m_AddLines[0].Length==0)
            {
                m_Lines.Add(string.Empty);
            }

			Resize ();
		}
	}

	private void HandleKeys()
	{
		string inputString = Manager.GetInputControl().inputString(m_HandleKeysWhenHasFocus);

		m_Time += Time.deltaTime;

		// The cursor added last frame is removed first, so backspace, typing and submit work on
		// the text without it.
		if (m_AddedCursor)
		{
			if (m_InputFieldsOutputText.text.Length > 0)
			{
				m_InputFieldsOutputText.text = m_InputFieldsOutputText.text.Substring (0, m_InputFieldsOutputText.text.Length - 1);
			}
			m_AddedCursor = false;
		}

		if (inputString.Length > 0)
		{
			Debug.Log (inputString);
		}

		if (inputString == "\r")				// enter, check for submit
		{
			OnSubmit (m_InputFieldsOutputText.text);
		}

		if (inputString=="\b" && m_InputFieldsOutputText.text.Length>0)
		{
			int was = m_InputFieldsOutputText.text.Length ;
			string ori = m_InputFieldsOutputText.text;
			m_InputFieldsOutputText.text = m_InputFieldsOutputText.text.Substring(0, was-1);
			Debug.LogError (" backspace" + Manager.GetInputControl().HasFocus(m_HandleKeysWhenHasFocus)
				+ " text " + m_InputFieldsOutputText.text + " len now " +  m_InputFieldsOutputText.text.Length + " was " + was
				+ " ori " + ori + " now " + m_InputFieldsOutputText.text);
		}
		else if (inputString.Length == 1 && inputString != "\r" && inputString != "\b")
		{
			m_InputFieldsOutputText.text += inputString;
		}

		if (Manager.GetInputControl().HasFocus(m_HandleKeysWhenHasFocus))
		{
			// stamp is floor(m_Time*3), and odd stamps show the cursor, so it toggles every third
			// of a second. For example, 0.4 s gives 1 (shown) and 0.7 s gives 2 (hidden).
			int stamp = (int)(m_Time * 3f);
			if ((stamp & 0x1) == 1)
			{
				m_AddedCursor = true;
				m_InputFieldsOutputText.text += "_";
			}
			else
			{
				m_AddedCursor = false;
			}
		}
	}

	public void OnSubmit(string _input)
	{
		Debug.Log (" on submit ");

        m_AddLines.Add(_input);                                     // echo users inout entry as a normal line

		if (m_Handler != null)
		{
            m_AddLines.AddRange(m_Handler.ProcessCommand(_input));
		}

        m_InputFieldsOutputText.text = string.Empty;

        // m_FakeTextInProgress stays true from Start, so the next FakeText call starts typing the
        // new lines at the base speed.
        m_FakeTextSpeed = 160f;

        Resize ();
	}

	public void Resize()
	{
		// The number of lines that fit is the height over fontSize+3, rounded down. A height of
		// 300 with font size 17 gives 15.
		float textHeight = m_Text.rectTransform.rect.height;

		float fHeight = textHeight;

		fHeight /= (m_Text.fontSize+3f);

		fHeight = Mathf.Floor (fHeight);

        // The +1 keeps one row free for the prompt. With 20 lines and 15 that fit, display starts
        // at index 6 and shows indexes 6 to 19.
        int firstIndex = m_Lines.Count - (int)fHeight + 1;

		if (firstIndex < 0)
		{
			firstIndex = 0;
		}

		string temp = string.Empty;
		int lineCount = 0;
		for (int i=0; i<fHeight; i++)
		{
			if (i + firstIndex < m_Lines.Count)
			{
				temp += m_Lines [i + firstIndex] + "\n";
				lineCount++;
			}
		}

		// input command postion
		if (temp.EndsWith ("\n"))
		{
			// m_User is read here without a null check, so m_Handler must be assigned before Start
			// calls Resize.
			temp += m_Handler.m_User + ">";
		}
		else
		{
			temp += "\n" + m_Handler.m_User + ">";
		}

		m_Text.text = temp;

		// The extra count is the prompt row. The input text sits 20 plus 10 per character of the
		// user name to the right, and one line height below each counted row, less
		// m_OffsetForInputLine.
		lineCount++;
		m_InputFieldsOutputText.rectTransform.anchoredPosition =
			new Vector2 (20f + m_Handler.m_User.Length * 10f, -lineCount * (m_Text.fontSize+3) - m_OffsetForInputLine);
	}
}
