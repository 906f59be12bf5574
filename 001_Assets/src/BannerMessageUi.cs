/*
 * Shows a sliding banner with a main heading and optional top and bottom lines. ShowMessage fills
 * in the texts, hides each optional line whose text is null or empty, brings the banner to the
 * front, plays the banner sound and starts a coroutine. The coroutine plays the slide-in state,
 * waits, plays the slide-out state and then deactivates the object. A new message stops any
 * running coroutine first. Disabling the object stops the coroutine and clears its handle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BannerMessageUi : MonoBehaviour
{

	[Tooltip("Displays primary heading text, always visible")]
	public Text m_Heading;

	[Tooltip("GameObject contains a single text item as child, used to show top text, will be disabled if no heading text")]
	public GameObject m_HeadingTop;

	[Tooltip("GameObject contains a single text item as child, used to show bottom text, will be disabled if no heading text")]
	public GameObject m_HeadingBottom;

	protected Text HeadingTopText
	{
		get { return m_HeadingTop.GetComponentInChildren<Text>( true ); }
	}

	protected Text HeadingBottomText
	{
		get { return m_HeadingBottom.GetComponentInChildren<Text>( true ); }
	}

	[Tooltip("Default time to wait between sliding in and out")]
	public float m_PauseTime = 3f;

	[Tooltip("Slide in animation controller state")]
	public string m_SlideIn = "BannerSlideIn";

	[Tooltip("Slide out animation controller state")]
	public string m_SlideOut = "BannerSlideOut";

	protected Animator m_Animator;
	protected Coroutine m_BannerRoutine;
	
	protected Animator Animator
	{
		get { return m_Animator ?? ( m_Animator = GetComponent<Animator>() ); }
	}

	public void ShowMessage( string heading1, string headingTop = null, string headingBottom = null, float pauseTime = -1 )
	{
		// A pause of -1 means "use the default", so ShowMessage("X") waits m_PauseTime (3 seconds
		// unless changed in the inspector).
		pauseTime = ( pauseTime != -1 ) ? pauseTime : m_PauseTime;

		// A running banner is stopped so that two routines never drive the same Animator at once.
		StopBannerRoutine();

		// The object must be active before StartCoroutine, because Unity cannot start a coroutine
		// on an inactive GameObject.
		gameObject.SetActive( true );

		// Last sibling is drawn last in its UI parent, so the banner appears above its siblings.
		transform.SetAsLastSibling();
		
		m_Heading.text = heading1;
		HeadingTopText.text = headingTop;
		HeadingBottomText.text = headingBottom;
		
		m_HeadingTop.gameObject.SetActive( !string.IsNullOrEmpty( headingTop ) );
		m_HeadingBottom.gameObject.SetActive( !string.IsNullOrEmpty( headingBottom ) );
		
		Manager.GetAudioManager().Play( Manager.GetAudioManager().m_DisplayBanner );
		
		m_BannerRoutine = StartCoroutine( AnimRoutine( pauseTime ) );
	}
	
	void StopBannerRoutine()
	{
		if( m_BannerRoutine != null )
		{
			StopCoroutine( m_BannerRoutine );
			m_BannerRoutine = null;
		}
	}
	
	IEnumerator AnimRoutine( float pauseTime )
	{
		yield return Animator.PlayAndWait( this, m_SlideIn, 0 );
		
		yield return this.WaitForSeconds( pauseTime, true );
		
		yield return Animator.PlayAndWait( this, m_SlideOut, 0 );
		
		gameObject.SetActive( false );
	}

	void OnDisable()
	{
		Hide();
		// Unity stops coroutines when the object is disabled, so the stale handle is cleared and
		// not passed to StopCoroutine later.
		m_BannerRoutine = null;
	}

	public void Hide()
	{
		gameObject.SetActive( false );
	}
}
