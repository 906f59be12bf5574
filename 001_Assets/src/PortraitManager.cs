/*
 * Produces portrait images of AIEntities by rendering their wardrobe through one
 * ModelPreviewManager instance. Results are cached in an LRU cache keyed by the Wardrobe's
 * WardrobeBuildInstance, so entities with the same key share a portrait. GetPortrait copies a
 * cached portrait straight into the caller's texture. Otherwise it starts a coroutine that waits
 * for a nonzero key and for the preview manager to go idle (inactive). The coroutine then previews
 * the wardrobe, waits for ReadyToRender, renders, compresses and caches the result, and copies it
 * into the caller's texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PortraitManager : MonoBehaviour
{
	/// <summary>
	/// Pairs the entity with the caller-owned texture that should receive its portrait.
	/// </summary>
	private struct PortraitJob
	{
		private readonly AIEntity m_AiEntity;

		private readonly Texture2D m_Texture;

		public AIEntity AiEntity
		{
			get
			{
				return m_AiEntity;
			}
		}

		public Texture2D Texture
		{
			get
			{
				return m_Texture;
			}
		}

		public PortraitJob(AIEntity aiEntity, Texture2D texture)
		{
			m_AiEntity = aiEntity;
			m_Texture = texture;
		}
	}

	public ModelPreviewManager m_ModelPreviewManager;

	protected List<ModelPreviewManager> m_PreviewManagers = new List<ModelPreviewManager>();

	protected LRUCache<int, Texture2D> m_Portraits = new LRUCache<int, Texture2D>();

	private void Awake()
	{
		// The prefab reference is replaced by a scene instance owned here; the inactive state
		// marks it as idle.
		m_ModelPreviewManager = UnityEngine.Object.Instantiate(m_ModelPreviewManager);
		m_ModelPreviewManager.gameObject.SetActive(false);
	}

	public void GetPortrait(AIEntity aiEntity, Texture2D targetTexture)
	{
		// Unity cannot start a coroutine on an inactive GameObject, so this one is activated
		// first.
		base.gameObject.SetActive(true);
		Texture2D existingTexture = GetExistingTexture(aiEntity);
		if (existingTexture != null)
		{
			CopyPixels(existingTexture, targetTexture);
		}
		else
		{
			StartCoroutine(PhotographCoroutine(new PortraitJob(aiEntity, targetTexture)));
		}
	}

	private static void CopyRenderTexture(RenderTexture renderTexture, Texture2D targetTexture)
	{
		// ReadPixels reads from RenderTexture.active, so the previous active target is saved and
		// restored around the read.
		RenderTexture active = RenderTexture.active;
		RenderTexture.active = renderTexture;
		targetTexture.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), 0, 0);
		targetTexture.Apply();
		targetTexture.Compress(true);
		RenderTexture.active = active;
	}

	private IEnumerator PhotographCoroutine(PortraitJob portraitJob)
	{
		int key = GetKey(portraitJob.AiEntity);
		// A key of 0 is treated as not ready, so the job waits until the wardrobe reports a
		// nonzero value.
		if (key == 0)
		{
			yield return StartCoroutine(WaitForValidKey(portraitJob.AiEntity));
		}
		// There is one shared preview manager, so a job waits until the previous job sets it
		// inactive at the end of its coroutine.
		if (m_ModelPreviewManager.gameObject.activeSelf)
		{
			yield return this.WaitForActive(m_ModelPreviewManager.gameObject, false);
		}
		m_ModelPreviewManager.PreviewWardrobeInstance(portraitJob.AiEntity.m_Wardrobe);
		yield return this.WaitForBool(m_ModelPreviewManager.ReadyToRender, true);
		if (portraitJob.AiEntity != null && portraitJob.Texture != null)
		{
			// The cache is checked again because another job for the same key may have filled it
			// during the waits.
			Texture2D existingTexture = GetExistingTexture(portraitJob.AiEntity);
			if (existingTexture == null)
			{
				m_ModelPreviewManager.DoRender();
				Texture2D texture = CreateCompatibleTexture2D();
				CopyRenderTexture(m_ModelPreviewManager.RenderTexture, texture);
				AddPortrait(GetKey(portraitJob.AiEntity), texture);
			}
			if (portraitJob.Texture != null)
			{
				CopyPixels(m_Portraits[GetKey(portraitJob.AiEntity)], portraitJob.Texture);
			}
		}
		m_ModelPreviewManager.gameObject.SetActive(false);
	}

	private IEnumerator WaitForValidKey(AIEntity aiEntity)
	{
		// The loop ends once the entity is destroyed (Unity null) or has a nonzero key.
		while (aiEntity != null && GetKey(aiEntity) == 0)
		{
			yield return null;
		}
	}

	private int GetKey(AIEntity aiEntity)
	{
		return aiEntity.GetComponent<Wardrobe>().WardrobeBuildInstance;
	}

	private void AddPortrait(int key, Texture2D texture)
	{
		m_Portraits.Add(key, texture);
	}

	protected void CopyPixels(Texture2D src, Texture2D dest)
	{
		dest.SetPixels(src.GetPixels());
		dest.Apply(false);
	}

	public Texture2D CreateCompatibleTexture2D()
	{
		return m_ModelPreviewManager.CreateCompatibleTexture2D();
	}

	protected Texture2D GetExistingTexture(AIEntity aiEntity)
	{
		int key = GetKey(aiEntity);
		// A missing key yields null, which sends GetPortrait down the rendering path.
		return (!m_Portraits.ContainsKey(key)) ? null : m_Portraits[key];
	}

	private void OnDestroy()
	{
		foreach (ModelPreviewManager previewManager in m_PreviewManagers)
		{
			Manager.Destroy(previewManager.gameObject);
		}
		m_PreviewManagers.Clear();
		ClearAll();
	}

	private void ClearAll()
	{
		m_Portraits.Clear();
	}

	public bool CanPhotograph(AIEntity aiEntity)
	{
		// A missing entity or wardrobe cannot be photographed; otherwise the preview manager
		// decides.
		if (aiEntity == null || aiEntity.m_Wardrobe == null)
		{
			return false;
		}
		return m_ModelPreviewManager.CanPreviewWardrobeInstance(aiEntity.m_Wardrobe);
	}
}
