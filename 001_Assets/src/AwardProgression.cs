/*
 * Awards its progression data element each time the object is enabled; each reset deactivates the
 * object again, so a later enable awards the element anew.
 */
using UnityEngine;
 
public class AwardProgression : MonoBehaviour
{
	public int m_ProgressionDataElement = 0;
	public ProgressionManager m_ProgressionManagerEDITOR;

	void Start ()
	{
		SaveGame.OnReset += OnReset;
	}

	void OnDestroy ()
	{
		SaveGame.OnReset -= OnReset;
	}

	void OnEnable ()
	{
		Manager.GetProgressionManager().AwardProgressionDataElement(m_ProgressionDataElement);
	}

	void OnReset(int pass, bool lastPass)
	{
		if (pass == 0)
		{
			gameObject.SetActive(false);
		}
	}
}
