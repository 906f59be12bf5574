/*
 * Draws a UI line by sizing and rotating its RectTransform: width is thickness, height is segment
 * length, and the bottom-middle pivot makes the rect grow from Origin toward End. Setters mark it
 * dirty and Update reapplies the layout at most once per frame; AddLine creates the object plain
 * or from a template.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineUi : MonoBehaviour
{
	Image m_Image;
	Vector2 m_Origin, m_End;

	bool m_Dirty;

	float m_Width = 1;

	RectTransform m_RectTransform;
	
	
	public float Width
	{
		get
		{
			return m_Width;
		}
		set
		{
			m_Width = value;
			m_Dirty = true;
		}
	}


	public Vector2 Origin
	{
		get
		{
			return m_Origin;
		}
		set 
		{ 
			m_Origin = value;
			m_Dirty = true;
		}
	}
	
	
	public Vector2 End
	{
		get 
		{
			return m_End;
		}
		set
		{
			m_End = value;
			m_Dirty = true;
		}
	}


	public Image Image
	{
		get
		{
			return m_Image;
		}
		set
		{
			m_Image = value;
		}
	}
	
	
	float GetLineLength()
	{
		return (End - Origin).magnitude;
	}
	
	
	void OnChanged()
	{
		// Zero anchors put anchoredPosition in the parent's space, measured from its bottom-left
		// corner.
		m_RectTransform.anchorMin = new Vector2(0,0);
		m_RectTransform.anchorMax = new Vector2(0,0);
		m_RectTransform.anchoredPosition = Origin;
		m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Width);
		m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetLineLength());
		m_RectTransform.localRotation = GetRotation ();
		m_RectTransform.localScale = new Vector3 ( 1, 1, 1 );	
	}


	Quaternion GetRotation ()
	{
		return Quaternion.AngleAxis ( GetAngleDeg (), new Vector3 ( 0,0,-1) );
	}


	float GetAngleDeg ()
	{
		Vector2 delta = End-Origin;
		// Atan2(x, y) measures from straight up, and turning about -Z makes it clockwise; a delta
		// of (1, 0) gives 90 degrees and rotates the upright rect onto +X.
		return Mathf.Atan2 ( delta.x, ( End-Origin ).y ) * 57.29578f;
	}

	
	void Awake ()
	{
		m_RectTransform = GetComponent<RectTransform>();
		// Pivot must be set before the first layout, as position and rotation act about it.
		m_RectTransform.pivot = new Vector2(0.5f,0);

		OnChanged();
	}
	
	
	void OnEnable()
	{
		OnChanged();
	}
	
	
	void Update()
	{
		if (m_Dirty)
		{
			OnChanged();
			m_Dirty = false;
		}
	}


	public static LineUi AddLine ( RectTransform parent )
	{
		GameObject go = new GameObject("Line");
		go.transform.parent = parent;
		go.AddComponent<RectTransform>();
		LineUi line = go.AddComponent<LineUi>();
		line.Image = go.AddComponent<Image>();
		return line;
	}

	public static LineUi AddLine ( RectTransform parent, RectTransform template )
	{
		RectTransform lineTransform = Instantiate ( template );
		if ( lineTransform == null )
		{
			Debug.LogError ( "Failed to instantiate line instance using prefab, reverting to default" );
			return AddLine ( parent );
		}

		// False keeps the template's local layout.
		lineTransform.transform.SetParent(parent, false);

		LineUi line = lineTransform.gameObject.AddComponent<LineUi>();


		line.Image = lineTransform.gameObject.GetComponentInChildren<Image>();
		if ( line.Image == null )
		{
			Debug.LogWarning ( "No image could be found in LineUi template" );
		}

		return line;
	}
}
