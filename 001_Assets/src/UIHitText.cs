/*
 * Shows a text label that tracks its target through UIFollower and moves along screen y by
 * RiseSpeed per unscaled second. SetText fills in the text, repositions and activates the object,
 * and keeps the Text component disabled until the following frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIHitText : UIFollower
{
	protected Text m_Text;

	[Tooltip("Speed at which text rises (or falls)")]
	public float m_RiseSpeed = 65f;

	protected Vector3 m_ScreenOffset;

	public float RiseSpeed
	{
		get
		{
			return m_RiseSpeed;
		}
		set
		{
			m_RiseSpeed = value;
		}
	}

	private void Awake()
	{
		m_Text = GameObjectExtensions.GetComponent<Text>(base.gameObject, true);
	}

	public void SetColor(Color c)
	{
		m_Text.color = c;
	}

	public void SetPos(Vector3 pos)
	{
		m_WorldSpaceOffset = pos;
	}

	public void SetText(string text)
	{
		m_Text.text = text;
		FollowTarget();
		base.gameObject.SetActive(true);
		m_Text.enabled = false;
		StartCoroutine(TurnOn());
	}

	private IEnumerator TurnOn()
	{
		yield return null;
		m_Text.enabled = true;
	}

	protected override void Update()
	{
		m_ScreenSpaceOffset.y += m_RiseSpeed * Time.unscaledDeltaTime;
		FollowTarget();
	}
}
