/*
 * Shows the model preview's render texture in a RawImage that it adds on awake, using its own copy
 * of the preview material. Dragging horizontally spins the model. Each frame it rebinds the
 * texture when the render texture changes and refits the image when its rect has changed. The
 * preview manager is fetched lazily from the UI manager unless one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class ModelPreviewImage : MonoBehaviour, IDragHandler
{
	public Material m_ModelPreviewMaterial;
	protected RawImage m_ModelPreviewImage;
	protected RectTransform m_RectTransform;

	protected ModelPreviewManager m_ModelPreviewManager;
	public ModelPreviewManager ModelPreviewManager
	{
		get { if( m_ModelPreviewManager == null ) m_ModelPreviewManager = Manager.GetUIManager().GetModelPreviewManager(); return m_ModelPreviewManager; }
		set { m_ModelPreviewManager = value; }
	}

	[Tooltip("How fast the model rotates with respect to mouse movement")]
	public float m_RotationScale = 0.5f;

	void Awake()
	{
		m_ModelPreviewImage = gameObject.AddComponent<RawImage>();
		// The material is instantiated so that setting _MainTex on this image leaves the shared
		// material asset unchanged.
		m_ModelPreviewImage.material = Instantiate(m_ModelPreviewMaterial);
		m_RectTransform = GetComponent<RectTransform>();
	}

	void OnEnable()
	{
		// Starts hidden; UpdateTexture shows it only when a model is visible and the manager
		// component is enabled.
		m_ModelPreviewImage.enabled = false;
		UpdateTexture();
	}

	void PositionTexture()
	{
		if(m_RectTransform.hasChanged && m_ModelPreviewImage.enabled && m_ModelPreviewImage != null)
		{
			m_ModelPreviewImage.FitToRect(m_RectTransform);
			// Clearing the flag means the next refit happens only after another transform change.
			m_RectTransform.hasChanged = false;
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Rotation is scaled and inverted: a 10-pixel drag to the right with the default 0.5 scale
		// rotates by -5.
		ModelPreviewManager.RotateY(eventData.delta.x * -m_RotationScale);
	}

	void UpdateTexture()
	{
		// Once shown, the image keeps updating even after the model is hidden, so the else branch
		// can still turn it off.
		if(!ModelPreviewManager.IsModelVisible && !m_ModelPreviewImage.enabled )
		{
			return;
		}

		if(ModelPreviewManager.enabled)
		{
			m_ModelPreviewImage.enabled = true;
			// Texture and material are reassigned only when the render texture instance differs,
			// which avoids calling SetTexture every frame.
			if(m_ModelPreviewImage.texture != ModelPreviewManager.RenderTexture)
			{
				m_ModelPreviewImage.texture = ModelPreviewManager.RenderTexture;
				m_ModelPreviewImage.material.SetTexture("_MainTex", m_ModelPreviewImage.texture);
			}
		}
		else
		{
			m_ModelPreviewImage.enabled = false;
		}
	}

	void Update()
	{
		// The texture is updated before positioning, because PositionTexture skips while the image
		// is disabled.
		UpdateTexture();
		PositionTexture();
	}
}
