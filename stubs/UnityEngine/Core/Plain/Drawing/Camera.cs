// Part of the engine stand-in: Camera (plain: nothing is rendered; the projections between world, viewport and
// screen points are worked out from the camera's transform, field of view and the fixed screen).
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
	public enum RenderingPath { Forward = 1, DeferredLighting = 2 }
	[System.Flags]
	public enum DepthTextureMode { None = 0, Depth = 1 }

	public sealed class Camera : Behaviour
	{
		// The camera drawing at the moment: the stand-in never draws, so there is none.
		public static Camera current => null;
		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderingPath renderingPath { get; set; } = RenderingPath.Forward;
		public RenderingPath actualRenderingPath => renderingPath;
		public DepthTextureMode depthTextureMode { get; set; }
		public bool hdr { get; set; }
		public RenderTexture targetTexture { get; set; }

		float pixelWidth => (targetTexture != null ? targetTexture.width : Screen.width) * rect.width;
		float pixelHeight => (targetTexture != null ? targetTexture.height : Screen.height) * rect.height;
		/// <summary>
		/// Read-only here, though Unity lets aspect be set; Unity's pixelWidth and pixelHeight are
		/// also public whole numbers, not private floats.
		/// </summary>
		public float aspect => pixelHeight > 0f ? pixelWidth / pixelHeight : 1f;

		public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
		public Matrix4x4 projectionMatrix => orthographic
			? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
			: Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

		// Half the size of the view at one unit of distance (perspective) or at any distance (orthographic).
		Vector2 HalfExtent(float distance)
		{
			float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtent(local.z);
			if (half.x == 0f || half.y == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtent(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			float x0 = rect.x * (pixelWidth / rect.width), y0 = rect.y * (pixelHeight / rect.height);
			return new Vector3((position.x - x0) / pixelWidth, (position.y - y0) / pixelHeight, position.z);
		}

		/// <summary>
		/// Public in Unity, as is ViewportPointToRay; here they are called only by the screen
		/// conversions of this class.
		/// </summary>
		Vector3 ViewportToScreenPoint(Vector3 position)
		{
			float x0 = rect.x * (pixelWidth / rect.width), y0 = rect.y * (pixelHeight / rect.height);
			return new Vector3(x0 + position.x * pixelWidth, y0 + position.y * pixelHeight, position.z);
		}

		Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

		/// <summary>
		/// Empty: Unity renders the view into the camera's target at once, and a replacement shader
		/// changes later renders; here these calls have no effect.
		/// </summary>
		public void Render() { }
		public void RenderWithShader(Shader shader, string replacementTag) { }
		public void SetReplacementShader(Shader shader, string replacementTag) { }
		public void SetTargetBuffers(RenderBuffer[] colorBuffer, RenderBuffer depthBuffer) { }

		/// <summary>
		/// Unlike Unity's CopyFrom, which also gives this camera the other camera's layer, this
		/// leaves the layer as it was.
		/// </summary>
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			rect = other.rect;
			depth = other.depth;
			cullingMask = other.cullingMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			renderingPath = other.renderingPath;
			depthTextureMode = other.depthTextureMode;
			hdr = other.hdr;
			targetTexture = other.targetTexture;
			transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
		}
	}
}
