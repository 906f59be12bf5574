/*
 * Drives an Animator from ValueBroadcaster messages. Start registers one listener ID per channel
 * name and hashes the target state names; afterwards bool messages cross-fade into an effect state
 * and int messages set a stage parameter. Each handler compares the incoming ID with the stored
 * ones, so a message only acts when its ID matches.
 */
using UnityEngine;

public class Fx_CameraDistortionsManager : MonoBehaviour, ValueListener {
	private Animator m_FxCameradistortionsAnimation;

	/// <summary>
	/// Each ID holds what _AddListener returned for its channel and stays -1 until Start runs.
	/// </summary>
	int m_BroadcastIDFx_ExplosionSmall = -1;

	int m_BroadcastIDFx_WorldScanOverideStart = -1;
	int m_BroadcastIDFx_WorldScanOverideStage = -1;

	int m_LayerIDTeamStimulant = -1;
	int m_BroadcastIDFx_TeamStimulantStart = -1;
	int m_BroadcastIDFx_TeamStimulantStage = -1;


	int hash_Fx_CameraDistortion_VsyncTear;
	int hash_Fx_WorldScan_S1;

	
	int hash_Fx_TeamStimulant_S1;

	// Use this for initialization
	void Start ()
	{
		m_FxCameradistortionsAnimation = gameObject.GetComponent<Animator>();

		m_BroadcastIDFx_ExplosionSmall =ValueBroadcaster._AddListener("_Fx_ExplosionSmall",this);

		m_BroadcastIDFx_WorldScanOverideStart =ValueBroadcaster._AddListener("_Fx_WorldScanOverideStart",this);
		m_BroadcastIDFx_WorldScanOverideStage = ValueBroadcaster._AddListener("_Fx_WorldScanOverideStage",this);


		m_LayerIDTeamStimulant = GetLayerIndex("Team Stimulant",m_FxCameradistortionsAnimation);
		m_BroadcastIDFx_TeamStimulantStart = ValueBroadcaster._AddListener("_Fx_TeamStimulantStart",this);
		m_BroadcastIDFx_TeamStimulantStage = ValueBroadcaster._AddListener("_Fx_TeamStimulantStage",this);

		// Layer and state names are hashed once so every CrossFade call can pass an int instead of
		// a string.
		hash_Fx_CameraDistortion_VsyncTear = Animator.StringToHash("Additive Effects.Fx_CameraDistortion_VsyncTear");
		hash_Fx_WorldScan_S1 = Animator.StringToHash("Base Layer.Fx_WorldScan_S1");
		hash_Fx_TeamStimulant_S1 = Animator.StringToHash("Team Stimulant.Fx_TeamStimulant_S1");
	}

	/// <summary>
	/// Float and string broadcasts have no effect on this component.
	/// </summary>
	public void ReceiveValueBroadcast (float v ,int id){
	}
	
	public void ReceiveValueBroadcast (int v ,int id){

		if(id == m_BroadcastIDFx_WorldScanOverideStage){
			m_FxCameradistortionsAnimation.SetInteger("Fx_WorldScan_Stage", v);

		}

		if(id == m_BroadcastIDFx_TeamStimulantStage){
			m_FxCameradistortionsAnimation.SetInteger("Fx_TeamStimulant_Stage", v);
			
			
		}
	
	}
	
	public void ReceiveValueBroadcast (string v,int id){
	}
	public void ReceiveValueBroadcast (bool v,int id){



		// The bool value itself is never checked, so a false message triggers the fade as well;
		// the explosion and team stimulant fades take 0.1 of normalized transition time, the world
		// scan 0.25.
		if(id == m_BroadcastIDFx_ExplosionSmall){
			m_FxCameradistortionsAnimation.CrossFade(hash_Fx_CameraDistortion_VsyncTear, 0.1f);

		}


		if(id == m_BroadcastIDFx_WorldScanOverideStart){

			m_FxCameradistortionsAnimation.CrossFade(hash_Fx_WorldScan_S1, 0.25f);
			
		}


		if(id == m_BroadcastIDFx_TeamStimulantStart){
			
			m_FxCameradistortionsAnimation.CrossFade(hash_Fx_TeamStimulant_S1, 0.1f);
			
		}
	}

	/// <summary>
	/// Scans the layers in order and returns the first index whose name matches exactly, or -1 when
	/// none does.
	/// </summary>
	int GetLayerIndex(string layerName, Animator animator )
	{
		for (int  i = 0, c = animator.layerCount ; i < c; i++)
		{			
			if (layerName == animator.GetLayerName(i))
			{				
				return i;
			}
		}
		return -1;
	}

}
