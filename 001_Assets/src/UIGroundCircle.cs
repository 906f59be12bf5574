/*
 * Draws a ring with a LineRenderer that grows from zero to its target radius over a short window
 * of unscaled time, and can follow a transform. A configured instance calls Create(points, radius,
 * ...) to clone itself and Init the clone. After that, Update advances the grow timer and
 * TimerChanged rebuilds the ring at the scaled radius. A coroutine started in OnEnable raycasts a
 * few vertices each frame to move them onto the Ground layer. Each rebuild during growth resets
 * the heights to m_Height, and the raycasts then restore them over later frames. SetTime,
 * SetRadius and SetLooping also pass their values on to the optional child circle made in Init.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class UIGroundCircle : MonoBehaviour
{
	public Material m_Material;

	[Tooltip("Texture scaling 0 = no scaling.")]
	public float m_TextureScale = 10f;

	[Tooltip("Active only while world scan is active.")]
	public bool m_OnlyDuringWorldScan;

	[Tooltip("Created as a child of the primary circle")]
	public UIGroundCircle m_ChildCircle;

	[Tooltip("Width of ground circle line. > 0 is absolute value < 0 is percentage of radius")]
	public float m_Width = 1f;

	[Tooltip("Layer that this ground cricle is created on")]
	public string m_LayerName;

	public bool m_RayCastHeight = true;

	private float m_GrowTime = 0.18f;

	private int m_PointCount;

	private float m_Radius;

	public float m_Height;

	private LineRenderer m_LineRenderer;

	private Transform m_FollowTransform;

	private Vector3[] m_Points;

	private float m_GrowTimer;

	private MaterialPropertyBlock m_PropertyBlock;

	private bool m_Loop;

	private int m_GroundLayer;

	private UIGroundCircle m_ChildCircleInstance;

	public static UIGroundCircle Create()
	{
		GameObject obj = new GameObject("UIGroundCircle", typeof(UIGroundCircle), typeof(LineRenderer));
		return obj.GetComponent<UIGroundCircle>();
	}

	private void Awake()
	{
		// Bit mask for the Ground layer, used as the only filter for the height raycasts.
		m_GroundLayer = 1 << LayerMaskSafe.NameToLayer("Ground");
		m_PropertyBlock = new MaterialPropertyBlock();
	}

	public UIGroundCircle Create(int points, float radius, float height = 0f, Transform follow = null)
	{
		// Clones this object and runs Init on the clone; this instance is not initialized.
		UIGroundCircle uIGroundCircle = UnityEngine.Object.Instantiate(this);
		// A positive m_Width is used as is. Zero or a negative value scales with the radius:
		// m_Width -0.1 with radius 5 gives a width of 0.5.
		float width = ((!(m_Width > 0f)) ? (Mathf.Abs(m_Width) * radius) : m_Width);
		uIGroundCircle.Init(points, radius, width, m_Material, height, follow, m_TextureScale);
		return uIGroundCircle;
	}

	public void Init(int points, float radius, float width, Material material, float height = 0f, Transform follow = null, float textureScale = 10f)
	{
		m_LineRenderer = GetComponent<LineRenderer>();
		m_LineRenderer.useWorldSpace = false;
		m_LineRenderer.SetWidth(width, width);
		m_LineRenderer.material = material;
		if (textureScale != 0f)
		{
			m_LineRenderer.material.SetTextureScale("_MainTex", new Vector2(radius * m_TextureScale, 1f));
		}
		m_LineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		m_LineRenderer.receiveShadows = false;
		m_Height = height;
		m_FollowTransform = follow;
		m_PointCount = points;
		m_Radius = radius;
		// One extra vertex closes the ring: with points 4 there are 5 vertices, at 0, 90, 180, 270
		// and 360 degrees, so the last one repeats the first.
		m_LineRenderer.SetVertexCount(points + 1);
		m_Points = new Vector3[m_PointCount + 1];
		m_GrowTimer = 0f;
		if (!string.IsNullOrEmpty(m_LayerName))
		{
			base.gameObject.layer = LayerMask.NameToLayer(m_LayerName);
		}
		// The object starts active only if a scan is already running, then follows each scan
		// event; OnDestroy removes the handler.
		if (m_OnlyDuringWorldScan)
		{
			base.gameObject.layer = 21;
			base.gameObject.SetActive(AbilityWorldScan.WorldScanInProgress);
			AbilityWorldScan.OnWorldScanEvent = (Action<bool>)Delegate.Combine(AbilityWorldScan.OnWorldScanEvent, new Action<bool>(OnWorldScanEvent));
		}
		if (m_ChildCircle != null)
		{
			// The child gets the same point count and radius but its own height. It has no follow
			// target and tracks the parent through parenting.
			m_ChildCircleInstance = m_ChildCircle.Create(points, radius, m_ChildCircle.m_Height);
			m_ChildCircleInstance.transform.SetParent(base.transform, false);
			m_ChildCircleInstance.transform.localPosition = Vector3.zero;
			m_ChildCircleInstance.transform.localRotation = Quaternion.identity;
		}
	}

	private void OnWorldScanEvent(bool active)
	{
		base.gameObject.SetActive(active);
	}

	private void OnDestroy()
	{
		AbilityWorldScan.OnWorldScanEvent = (Action<bool>)Delegate.Remove(AbilityWorldScan.OnWorldScanEvent, new Action<bool>(OnWorldScanEvent));
	}

	private void UpdateCircle(float radius)
	{
		if (m_Points == null)
		{
			return;
		}
		Vector3 vector = new Vector3(0f, m_Height, radius);
		float num = 360f / (float)m_PointCount;
		for (int i = 0; i < m_Points.Length; i++)
		{
			// Rotates the local point (0, height, radius) about the up axis; the positions are
			// local because useWorldSpace is off.
			m_Points[i] = Quaternion.AngleAxis(num * (float)i, Vector3.up) * vector;
			m_LineRenderer.SetPosition(i, m_Points[i]);
		}
		if (m_Loop)
		{
			Color tint = Color.white;
			// When looping, the radius passed in is m_Radius * progress, so alpha is 1 - progress:
			// half grown gives 0.5, fully grown gives 0.
			tint.a = 1f - radius / m_Radius;
			m_PropertyBlock.SetColor("_Tint", tint);
			m_LineRenderer.SetPropertyBlock(m_PropertyBlock);
		}
	}

	private void Update()
	{
		if (m_FollowTransform != null)
		{
			base.transform.position = m_FollowTransform.position;
		}
		// Growth uses unscaled time, so it ignores the time scale. The timer stops once it reaches
		// m_GrowTime unless looping resets it.
		if (m_GrowTimer < m_GrowTime)
		{
			m_GrowTimer += Time.unscaledDeltaTime;
			TimerChanged();
		}
	}

	private void OnEnable()
	{
		if (m_RayCastHeight)
		{
			// The routine is started on every enable, since deactivating the object stops its
			// coroutines.
			StartCoroutine(StickyLogicRoutine());
		}
	}

	private int RaycastCount
	{
		get
		{
			// Lerp clamps PerformanceIndex to 0..1. With 32 points and an index of 0.5, (int)16.5
			// gives 16 raycasts per frame.
			return (int)Mathf.Lerp(1f, m_PointCount, Manager.PerformanceIndex);
		}
	}

	private IEnumerator StickyLogicRoutine()
	{
		int nextTestVert = 0;
		while (true)
		{
			if (m_Points != null)
			{
				int raycastCount = RaycastCount;
				for (int i = 0; i < raycastCount; i++)
				{
					RaycastHit hitInfo;
					// The ray starts 1000 units above the vertex and travels 2000 units down, so
					// it finds ground up to 1000 units above or below.
					if (Physics.Raycast(base.transform.position + m_Points[nextTestVert] + Vector3.up * 1000f, Vector3.down, out hitInfo, 2000f, m_GroundLayer))
					{
						// Turns the hit into a local y offset and adds the circle's own height
						// offset on top.
						m_Points[nextTestVert].y = hitInfo.point.y - base.transform.position.y + m_Height;
					}
					m_LineRenderer.SetPosition(nextTestVert, m_Points[nextTestVert]);
					nextTestVert++;
					if (nextTestVert == m_Points.Length)
					{
						// Round-robin index: the whole ring is covered after about (points + 1) /
						// raycastCount frames.
						nextTestVert = 0;
					}
				}
			}
			yield return null;
		}
	}

	private void TimerChanged()
	{
		float num = Mathf.Clamp01(m_GrowTimer / m_GrowTime);
		UpdateCircle(m_Radius * num);
		// At full size in loop mode the timer resets, so the next Update grows the ring again from
		// zero.
		if (num == 1f && m_Loop)
		{
			m_GrowTimer = 0f;
		}
	}

	public void SetTime(float p)
	{
		m_GrowTime = p;
		// Redraws at once with the new duration applied to the current timer.
		TimerChanged();
		if (m_ChildCircleInstance != null)
		{
			m_ChildCircleInstance.SetTime(p);
		}
	}

	public void SetRadius(float r)
	{
		// Does not redraw; the new radius appears on the next TimerChanged.
		m_Radius = r;
		if (m_ChildCircleInstance != null)
		{
			m_ChildCircleInstance.SetRadius(r);
		}
	}

	public Transform GetTarget()
	{
		return m_FollowTransform;
	}

	public void SetLooping(bool looping)
	{
		m_Loop = looping;
		if (m_ChildCircleInstance != null)
		{
			m_ChildCircleInstance.SetLooping(looping);
		}
	}
}
