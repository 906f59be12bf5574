/*
 * Draws a UI arrow on the border of its parent rect, pointing toward a world target whenever that
 * target lies outside WorldCamera's viewport. UpdateUi runs every frame, on enable, and when the
 * camera or target changes. It enables the image only for an off-screen target plus
 * WorldSpaceOffset, then PointAt turns and places the arrow. Without a camera TargetOffScreen
 * returns false, so the image stays hidden. ParentRectTransform must be set before the image can
 * be enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class OffScreenPointer : MonoBehaviour
{
	[Tooltip("The pointer image")]
	public Image m_Image;

	[Tooltip("Manager flashing when target is being damaged")]
	public HealthFlasherUi m_HealtherFlasher;

	protected Transform m_Target;

	protected Vector3 m_WorldSpaceOffset;

	protected RectTransform m_ParentRectTransform;

	protected Camera m_WorldCamera;

	protected static readonly Vector3 VpCenter = new Vector3(0.5f, 0.5f, 0f);

	public RectTransform ParentRectTransform
	{
		get
		{
			return m_ParentRectTransform;
		}
		set
		{
			m_ParentRectTransform = value;
			// Passing false keeps the local layout values, so localPosition set in PointAt is
			// measured in the parent's space.
			base.transform.SetParent(m_ParentRectTransform, false);
		}
	}

	public Transform Target
	{
		get
		{
			return m_Target;
		}
		set
		{
			if (m_Target != value)
			{
				m_Target = value;
				OnTargetChanged();
			}
		}
	}

	public Vector3 WorldSpaceOffset
	{
		get
		{
			return m_WorldSpaceOffset;
		}
		set
		{
			m_WorldSpaceOffset = value;
		}
	}

	private Vector3 TargetPosition
	{
		get
		{
			// A null target is treated as the world origin, plus the offset.
			return ((!(m_Target == null)) ? m_Target.position : Vector3.zero) + m_WorldSpaceOffset;
		}
	}

	public Color PointerColor
	{
		get
		{
			return m_Image.color;
		}
		set
		{
			m_Image.color = value;
		}
	}

	public Camera WorldCamera
	{
		get
		{
			return m_WorldCamera;
		}
		set
		{
			if (m_WorldCamera != value)
			{
				m_WorldCamera = value;
				UpdateUi();
			}
		}
	}

	protected bool TargetOffScreen(Vector3 targetPos)
	{
		if (WorldCamera != null)
		{
			Vector3 vector = WorldCamera.WorldToViewportPoint(targetPos);
			// Viewport coordinates run from 0 to 1 across the screen, with the upper edge
			// exclusive. For example, x = 1.2 means the target is right of the view. z is not
			// checked.
			return vector.x < 0f || vector.x >= 1f || vector.y < 0f || vector.y >= 1f;
		}
		return false;
	}

	protected void PointAt(Vector3 targetPosition)
	{
		// In camera-local space x is right and y is up, so dropping z leaves the target's
		// direction on the screen plane, measured from the view center.
		Vector3 vector = WorldCamera.transform.worldToLocalMatrix.MultiplyPoint(targetPosition);
		vector.z = 0f;
		base.transform.right = vector.normalized;
		float num = Vector2.Angle(base.transform.right, Vector2.right);
		float num2 = ParentRectTransform.rect.width / ParentRectTransform.rect.height;
		// This gives the distance from the parent's center to its border along the arrow's
		// direction. If |x/y| is below the aspect ratio, the ray meets the top or bottom edge at
		// (h/2)/sin. Otherwise it meets a side edge at (w/2)/cos. For a 1600x900 rect: direction
		// (0,1) gives 0 < 1.78, angle 90, distance 450. Direction (1,0) has y = 0, so the side
		// branch gives 800/cos 0 = 800. Abs covers angles above 90.
		float num3 = ((!(Mathf.Abs(base.transform.right.y) > 0f) || !(Mathf.Abs(base.transform.right.x / base.transform.right.y) < num2)) ? Mathf.Abs(ParentRectTransform.rect.width / 2f / Mathf.Cos(Mathf.Deg2Rad * num)) : Mathf.Abs(ParentRectTransform.rect.height / 2f / Mathf.Sin(Mathf.Deg2Rad * num)));
		base.transform.localPosition = base.transform.right * num3;
	}

	private void Awake()
	{
		m_Image = GetComponent<Image>();
		m_HealtherFlasher = GetComponent<HealthFlasherUi>();
	}

	private void Update()
	{
		UpdateUi();
	}

	private void OnEnable()
	{
		UpdateUi();
	}

	private void UpdateUi()
	{
		m_Image.enabled = TargetOffScreen(TargetPosition);
		if (m_Image.enabled)
		{
			PointAt(TargetPosition);
		}
	}

	private void OnTargetChanged()
	{
		if (m_HealtherFlasher != null)
		{
			// The flasher is given the new target's AIEntity.
			m_HealtherFlasher.Entity = Target.GetComponent<AIEntity>();
		}
		UpdateUi();
	}
}
