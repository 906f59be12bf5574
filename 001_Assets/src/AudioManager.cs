/*
 * Central audio controller for the game. It holds the buses and cues assigned in the inspector and
 * exposes one instance through Get(), which is set in Start, so Get() returns null before that.
 * Music runs through CueMusicState objects built in Awake: switching state saves the outgoing
 * cue's clip index and time, then resumes the incoming one from its own saved point. A per-frame
 * coroutine picks boss, combat, stealth or idle music from the AI combat register. Update eases
 * the pitch-bend bus toward m_WantPitch, and a fade coroutine blends music and SFX bus volumes
 * toward user-option targets, then notifies a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using AdvancedInspector;

[AdvancedInspector]
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// m_AudioPitchBend's UserPitch is driven every frame by Update, and Update also writes
    /// m_AudioMaster's UserVolume each frame while playing. Update does nothing at all if either
    /// bus is null.
    /// </summary>
    [Inspect]
    public SECTR_AudioBus   m_AudioMaster;
    [Inspect]
    public SECTR_AudioBus   m_AudioPitchBend;
    [Inspect]
    public SECTR_AudioBus	m_AudioMusic;
    [Inspect]
    public SECTR_AudioBus	m_AudioSFX;
    [Inspect]
    public SECTR_AudioBus   m_AudioSFXNonPitchable;
    [Inspect]
    public SECTR_AudioBus   m_AudioIntroMusic;
    [Inspect]
    public SECTR_AudioBus   m_AudioSFXDialogue;

    /// <summary>
    /// Passed by ref to SECTR_AudioSystem.System.InitCuesByName once, from Start or a later Update.
    /// The gameplay music routine indexes it with GameHUD.ScannerMessageSound.
    /// </summary>
    [Inspect]
    public SECTR_AudioCue[] m_CuesByName;

    /// <summary>
    /// Last corp speech started. PlayCorpSpeech refuses to start another while this one is Active,
    /// and the acknowledgement countdown in Update only runs once it has stopped.
    /// </summary>
    SECTR_AudioCueInstance m_CorpSpeechInstance;

    /// <summary>
    /// Armed by PlayCorpSpeech with a random 1 to 3 second delay. Update counts it down only while
    /// no corp speech is active, then plays the acknowledgement and clears the flag.
    /// </summary>
    public float m_PlayAcknowledgeTimer = 0;
    public bool m_PlayAcknowledge = false;

    //---
    [Inspect]
    public SECTR_AudioCue   m_CCTVAlarmIntruder;
    [Inspect]
    public SECTR_AudioCue   m_CCTVTannoyContacted;
    [Inspect]
    public SECTR_AudioCue   m_CCTVTannoyDetected;
    [Inspect]
    public SECTR_AudioCue   m_CCTVTannoyAccesDetected;
    
    [Inspect]
    public SECTR_AudioCue   m_CCTVServo;
    [Inspect]
    public SECTR_AudioCue   m_CCTVTannoyGeneral;
    /// <summary>
    /// Indexed by casting a CorpAudio value to int, so entry order must follow that enum.
    /// </summary>
    [Inspect]
    [Collection( typeof( CorpAudio ) )]
    public SECTR_AudioCue[] m_CorpSpeech;
    [Inspect]
    public SECTR_AudioCue   m_CorpSpeechStartBeep;
    //---

    [Inspect]
    public SECTR_AudioCue	m_LoginMusic;
    [Inspect]
    public SECTR_AudioCue	m_IdleMusic;
    [Inspect]
    public SECTR_AudioCue	m_CombatMusic;
    [Inspect]
    public SECTR_AudioCue   m_StealthMusic;
    [Inspect]
    public SECTR_AudioCue   m_CreditsMusic;
    [Inspect]
    public SECTR_AudioCue   m_BossCombatMusic;

    [Inspect]
    public SECTR_AudioCue   m_ScreamMale;
    [Inspect]
    public SECTR_AudioCue   m_ScreamFemale;
    [Inspect]
    public SECTR_AudioCue   m_DeathMale;
    [Inspect]
    public SECTR_AudioCue   m_DeathFemale;
    [Inspect]          
    public SECTR_AudioCue   m_HurtMale;
    [Inspect]
    public SECTR_AudioCue   m_HurtFemale;
    [Inspect]          
    public SECTR_AudioCue   m_CarStart;
    [Inspect]          
    public SECTR_AudioCue   m_CarStop;
    [Inspect]          
    public SECTR_AudioCue   m_CarDoorOpen;
    [Inspect]          
    public SECTR_AudioCue   m_CarDoorClose;

    [Inspect]          
    public SECTR_AudioCue   m_AgentHudSelect;
    [Inspect]          
    public SECTR_AudioCue   m_AgentHudDoubleSelect;
    [Inspect]          
    public SECTR_AudioCue   m_AgentHudSelectAbility;
    [Inspect]
    public SECTR_AudioCue   m_TogglePrimaryWeapon;
    [Inspect]
    public SECTR_AudioCue   m_ToggleWeaponFoldout;
    [Inspect]
    public SECTR_AudioCue   m_SelectWeapon;

    [Inspect]
    public SECTR_AudioCue   m_ShowEventPopupWindow;

    [Inspect]          
    public SECTR_AudioCue   m_ToggleMainMenu;
    [Inspect]          
    public SECTR_AudioCue   m_MenuButtonClick;
    [Inspect]          
    public SECTR_AudioCue   m_SelectMenuPanel;
    [Inspect]          
    public SECTR_AudioCue   m_SelectMenuListItem;

    [Inspect]          
    public SECTR_AudioCue   m_SelectLoadoutSlot;
    [Inspect]          
    public SECTR_AudioCue   m_LoadoutEquip;
    [Inspect]          
    public SECTR_AudioCue   m_LoadoutRemove;
    [Inspect]          
    public SECTR_AudioCue   m_LoadoutPurchase;

    [Inspect]          
    public SECTR_AudioCue   m_ResearchStart;
    [Inspect]          
    public SECTR_AudioCue   m_ResearchStop;
    [Inspect]          
    public SECTR_AudioCue   m_AddResearcher;

    [Inspect]          
    public SECTR_AudioCue   m_MapSetPing;
    [Inspect]          
    public SECTR_AudioCue   m_AutoTyper;

    [Inspect]          
    public SECTR_AudioCue   m_Teleport;
    [Inspect]          
    public SECTR_AudioCue   m_PickupAmmoCue;
    [Inspect]          
    public SECTR_AudioCue   m_SwordSlashCue;
    [Inspect]          
    public SECTR_AudioCue   m_SwordHitMetal;
    [Inspect]          
    public SECTR_AudioCue   m_SwordHitFlesh;
    [Inspect]          
    public SECTR_AudioCue   m_KickCue;
    [Inspect]          
    public SECTR_AudioCue   m_DamageShield;
    [Inspect]          
    public SECTR_AudioCue   m_DamageArmour;

    [Inspect]          
    public SECTR_AudioCue   m_ReloadPistol;
    [Inspect]          
    public SECTR_AudioCue   m_ReloadTwoHandWeapon;
    [Inspect]          
    public SECTR_AudioCue   m_ReloadHeavyWeapon;

    [Inspect]          
    public SECTR_AudioEnvironmentZone[] m_AmbientZones;

    [Inspect]
    public SECTR_AudioCue   m_GrenadeWhistle;
    [Inspect]
    public SECTR_AudioCue   m_GrenadeCountDownSilencer;
    [Inspect]
    public SECTR_AudioCue   m_GrenadeCountDownSmoke;
    [Inspect]
    public SECTR_AudioCue   m_GrenadeCountDownExplosion;
    [Inspect]
    public SECTR_AudioCue   m_GrenadeCountDownDistraction;
    [Inspect]
    public SECTR_AudioCue   m_GrenadeSonic;

    [Inspect]          
    public SECTR_AudioCue   m_BalisticSilenced;
    [Inspect]          
    public SECTR_AudioCue   m_LaserSilenced;
    [Inspect]          
    public SECTR_AudioCue   m_PlasmaSilenced;

    [Inspect]          
    public SECTR_AudioCue   m_ZipLine1;
    [Inspect]          
    public SECTR_AudioCue   m_ZipLine2;

    [Inspect]          
    public SECTR_AudioCue   m_ZipStart;
    [Inspect]          
    public SECTR_AudioCue   m_ZipStartAlt;
    [Inspect]          
    public SECTR_AudioCue   m_ZipGruntMale;
    [Inspect]          
    public SECTR_AudioCue   m_ZipGrunFemale;
    [Inspect]          
    public SECTR_AudioCue   m_ZipEnd;
    [Inspect]          
    public SECTR_AudioCue   m_EMPShotOverlay;
    [Inspect]          
    public SECTR_AudioCue   m_KnockbackShotOverlay;

    [Inspect]          
    public SECTR_AudioCue   m_GenericFootStep;
    [Inspect]          
    public SECTR_AudioCue   m_GenericFootStepRun;

    [Inspect]          
    public SECTR_AudioCue   m_ShieldOn;
    [Inspect]          
    public SECTR_AudioCue   m_ShieldOff;

    [Inspect]          
    public SECTR_AudioCue   m_BodyFallImpact;

    [Inspect]          
    public SECTR_AudioCue   m_DropAmmo;
    [Inspect]          
    public SECTR_AudioCue   m_RelayBeaconFastTravel;
    [Inspect]          
    public SECTR_AudioCue   m_ReinforcementsAlarm;
    [Inspect]          
    public SECTR_AudioCue   m_DisplayBanner;
    [Inspect]          
    public SECTR_AudioCue   m_PurchaseFail;
    [Inspect]          
    public SECTR_AudioCue   m_PurchaseSuccess;
    [Inspect]          
    public SECTR_AudioCue   m_SelectUnavailable;
    [Inspect]          
    public SECTR_AudioCue   m_NotificationGeneric;
    [Inspect]          
    public SECTR_AudioCue   m_NotificationResearchComplete;
    [Inspect]          
    public SECTR_AudioCue   m_EquipItem;
    [Inspect]          
    public SECTR_AudioCue   m_LevelUp;

    [Inspect]          
    public SECTR_AudioCue   m_DropPodHit;

    [Inspect]          
    public SECTR_AudioCue   m_AgentReviveCountDownLoop;
    [Inspect]          
    public SECTR_AudioCue   m_AgentReviveCountUpLoop;
    [Inspect]          
    public SECTR_AudioCue   m_AgentReviveSuccess;
    [Inspect]          
    public SECTR_AudioCue   m_AgentReviveFailDead;
    
    [Inspect]          
    public SECTR_AudioCue   m_MissionComplete;
    [Inspect]          
    public SECTR_AudioCue   m_SplashScreen;

    [Inspect]          
    public SECTR_AudioCue   m_StunnedPainMale;
    [Inspect]          
    public SECTR_AudioCue   m_StunnedPainFeMale;
    [Inspect]          
    public SECTR_AudioCue   m_TelegraphGas;

    [Inspect]          
    public SECTR_AudioCue   m_MissionRespawn;

    [Inspect]          
    public SECTR_AudioCue   m_HijackTimer;

    [Inspect]          
    public SECTR_AudioCue   m_ScrambleTimer;

    /// <summary>
    /// Picked from with weights taken from each cue's PlayProbability (see getRandomCueFromList);
    /// null entries carry no weight.
    /// </summary>
    [Tooltip("A list of one-shots that will play randomly around each civilian.")]
    [Inspect]
    public List<SECTR_AudioCue> m_CivilianOneShots = new List<SECTR_AudioCue>();
    /// <summary>
    /// x is the minimum and y the maximum, passed to Random.Range by GetTimeForNextOneShot for
    /// GroupID.Civs.
    /// </summary>
    [Inspect]
    [Tooltip("The min and max time between corp enemies one-shot playback.")]
    public Vector2 m_CivilianOneShotInterval = new Vector2( 30.0f, 60.0f );

    /// <summary>
    /// Weighted the same way as the civilian list and used for GroupID.Corporate.
    /// </summary>
    [Inspect]
    public List<SECTR_AudioCue> m_CorpsOneShots = new List<SECTR_AudioCue>();
    [Tooltip("The min and max time between corp enemies one-shot playback.")]
    [Inspect]
    public Vector2 m_CorpsOneShotInterval = new Vector2(30.0f, 60.0f);

    /// <summary>
    /// One state per music cue, each remembering where its cue was left off. All six are created in
    /// Awake from the cue fields above, so those cues must already be assigned by then.
    /// </summary>
    CueMusicState           m_LoginMusicState;
    CueMusicState           m_IdleMusicState;
    CueMusicState           m_CombatCueMusicState;
    CueMusicState           m_BossCombatMusicState;
    CueMusicState           m_StealthCueMusicState;
    CueMusicState           m_CreditsMusicState;
    /// <summary>
    /// Array order (login, idle, combat, boss, stealth, credits) sets the order
    /// DebugCycleMusicState steps through.
    /// </summary>
    CueMusicState[]         m_AllMusicStates;
    /// <summary>
    /// Null means no music state is selected. SetMusicState and StopAllMusic are the only writers.
    /// </summary>
    CueMusicState           m_CurrentMusicState;

    /// <summary>
    /// Assigned in Start, not Awake. If several instances start, the last one to start wins.
    /// </summary>
    static AudioManager     _instance;
    /// <summary>
    /// Stamped with Time.time whenever the music routine picks a combat state.
    /// </summary>
    float                   m_LastCombatTime = 0.0f;

    [Inspect]          public float        m_CCTVTannoyGeneralTimeMin = 3 * 60;// 3 minutes

	[Inspect]          public float        m_TimeDelayBeforeReturningToNormalMusic = 5.0f;
    /// <summary>
    /// Chooses which branch the gameplay music routine runs each frame.
    /// </summary>
    bool                    m_CheckingForMuisc = false;
    bool                    m_InStealth = false;

    /// <summary>
    /// Ensures InitCuesByName runs once: in Start if the audio system already exists, otherwise on
    /// the first Update where it does.
    /// </summary>
    bool                    m_InitCuesByNameDone = false;

    float m_MainMusicTime = 0.0f;
    float m_CombatMusicTime = 0.0f;
    float m_StealthMusicTime = 0.0f;
    int m_MainClipIdx = 0;

    // Fade volume stuff
    float m_FadeTimer;
    /// <summary>
    /// Shared fade state read by FadeVolumeRoutine. The From values are bus volumes captured when a
    /// fade begins, and the To values are multipliers of the user-option volumes.
    /// </summary>
    float m_FadeTime;
    float m_FromMusicVolume;
    float m_ToMusicVolume;
    float m_FromSFXVolume;
    float m_ToSFXVolume;

    /// <summary>
    /// When true, ToMusicVolume and ToSFXVolume ignore m_ToMusicVolume and m_ToSFXVolume and aim at
    /// the plain user-option volumes.
    /// </summary>
    bool m_RevertVolume;
    /// <summary>
    /// Receives FadeVolumeComplete when its fade ends, or earlier if another fade replaces it
    /// before then.
    /// </summary>
    public interface IFadeVolumeCallback { void FadeVolumeComplete(); }
	IFadeVolumeCallback m_IFadeVolumeCallback;

    /// <summary>
    /// Non-null while the fade coroutine runs; cleared in its finally block. A new fade request
    /// while one runs only rewrites the shared fields, and the running loop picks them up.
    /// </summary>
    Coroutine m_FadeRoutine = null;

	/// <summary>
	/// Non-null while UpdateGamePlayMusicRoutine runs, so StartGamePlayMusic never starts a second
	/// copy.
	/// </summary>
	Coroutine m_GamePlayMusicRoutine = null;

	/// ---
	/// pitch bend

    [HideInInspector] public float m_WantPitch = 1.0f;
    [Inspect]
    [Tooltip( "how much the pitch can change  in a single second" )]
    public float m_VehiclePitchBlendSpeed = 20.0f;
    [Inspect]
    [Tooltip( "max speed is about 20 so a value of 0.05 will double the pitch at max speed pitch=1.0f+carSpeed*m_VehicleSpeedToPitchMult pitch=1.0 is normal pitch" )]
    public float m_VehicleSpeedToPitchMult = 0.05f;
    /// <summary>
    /// Seconds for the pitch to move by 1.0. Update steps UserPitch by deltaTime divided by this,
    /// so 2.0 gives 0.5 per second.
    /// </summary>
    public float m_TimeToFadePitchChangeOver = 2.0f;

    public AudioManager()
	{
	}
    
	/// <summary>
	/// Returns the instance registered in Start, or null before any AudioManager has started.
	/// </summary>
	public static AudioManager Get()
	{
		return _instance;
	}

    /// <summary>
    /// Dereferences Get() directly, so calling it before Start has run throws a
    /// NullReferenceException.
    /// </summary>
    public static SECTR_AudioBus GetMainAudioBus()
    {
        return AudioManager.Get().m_AudioMaster;
    }

    /// <summary>
    /// The array initializer assigns each named state field as it builds the array, so both views
    /// share the same objects. The OnReset subscription is removed again in OnDestroy.
    /// </summary>
    void Awake()
    {
        m_AllMusicStates = new [] { 
            m_LoginMusicState = new CueMusicState( m_LoginMusic ),
            m_IdleMusicState = new CueMusicState( m_IdleMusic),
            m_CombatCueMusicState = new CueMusicState( m_CombatMusic),
            m_BossCombatMusicState = new CueMusicState( m_BossCombatMusic),
            m_StealthCueMusicState = new CueMusicState( m_StealthMusic ),
            m_CreditsMusicState = new CueMusicState( m_CreditsMusic )
        };

        SaveGame.OnReset += OnReset;
    }

    void OnDestroy()
	{
        SaveGame.OnReset -= OnReset;
	}

    /// <summary>
    /// Only pass 0 acts: it fades music and SFX back to the user-option volumes over one second.
    /// lastPass is not used.
    /// </summary>
    public void OnReset( int pass, bool lastPass )
    {
        // clear out saved settings
        if ( pass == 0 )
        {
            RevertFadeVolume( 1.0f );
        }
    }

    /// <summary>
    /// If SECTR_AudioSystem.System is still null here, the flag stays false and Update retries the
    /// cue initialisation each frame.
    /// </summary>
    void Start()
    {
		_instance = this;

        if(SECTR_AudioSystem.System != null)
        {
            m_InitCuesByNameDone = true;
            SECTR_AudioSystem.System.InitCuesByName(ref m_CuesByName);
        }
    }

    /// <summary>
    /// Disables every non-null zone except the one at _district, then enables that one if the index
    /// is in range and the slot is set. Example with three zones and district 1: zones 0 and 2 are
    /// disabled and zone 1 is enabled. An index at or past the end leaves every zone disabled.
    /// </summary>
    public void SetDistrict(int _district)
    {
        if(m_AmbientZones == null)
            return;
        for(int i = 0; i < m_AmbientZones.Length; i++)
        {
            if(m_AmbientZones[i] == null)
                continue;
            if(i != _district)
            {
                m_AmbientZones[i].enabled = false;
            }
        }
        if(_district < m_AmbientZones.Length && m_AmbientZones[_district] != null)
            m_AmbientZones[_district].enabled = true;
    }

    /// <summary>
    /// Ends only the automatic state switching; the current music keeps playing. The Start* and
    /// PlayMusic methods call this first so the routine cannot switch the state back on the next
    /// frame.
    /// </summary>
    public void StopGamePlayMusic()
    {
		this.SafeStopCoroutine( ref m_GamePlayMusicRoutine );
    }

    public void StartLoginMusic()
    {
		StopGamePlayMusic();
        SetMusicState( m_LoginMusicState );
    }

    public bool IsLoginMusicPlaying()
	{
		return IsMusicPlaying( m_LoginMusicState );
	}

    /// <summary>
    /// Stops the current cue, either at once or gently depending on the flag. The state is cleared
    /// without SaveState, so a later resume of that state starts from whatever position was last
    /// saved.
    /// </summary>
    public void StopAllMusic(bool immediately = false)
	{
		StopGamePlayMusic();

        if (m_CurrentMusicState != null)
        {
            m_CurrentMusicState.Stop( immediately );
            m_CurrentMusicState = null;
        }
    }

    /// <summary>
    /// Repeated calls are harmless while the routine is running, because the handle is only cleared
    /// when the routine ends.
    /// </summary>
    public void StartGamePlayMusic()
    {
        if (m_GamePlayMusicRoutine == null)
        {
            m_GamePlayMusicRoutine = StartCoroutine(UpdateGamePlayMusicRoutine());
        }
    }

    public void StartCreditsMusic()
    {
		StopGamePlayMusic();
        SetMusicState( m_CreditsMusicState );
    }

    public void PlayMusic( CueMusicState cueMusicState )
    {
		StopGamePlayMusic();
        SetMusicState( cueMusicState );
    }

    /// <summary>
    /// Reselecting the current state does nothing, which lets the music routine call this every
    /// frame without restarting a track. Example: combat, then idle, then combat again; combat's
    /// time is saved on the first switch and restored on the second.
    /// </summary>
    void SetMusicState( CueMusicState cueMusicState )
    {
        if( m_CurrentMusicState == cueMusicState )
            return;

        if (m_CurrentMusicState != null)
            m_CurrentMusicState.SaveState();

        m_CurrentMusicState = cueMusicState;
        m_CurrentMusicState.ResumeMusic();
    }

    void Update()
    {
        if( m_AudioMaster == null )
            return;
        if( m_AudioPitchBend == null )
            return;

        // Moves UserPitch toward the target at a fixed rate and clamps to m_WantPitch so it never
        // overshoots. Example: at 60 fps with a 2.0 fade time, each frame moves about 0.0083,
        // which is 0.5 per second.
        if ( m_WantPitch != m_AudioPitchBend.UserPitch )
        {
            float wantPitch = m_WantPitch;
            if( wantPitch < 1.0f )
            {
                // at slow speeds going little above 
                // 1 looks nicer to the ears, more natural
                wantPitch += 0.1f;
            }
            float diff = wantPitch - m_AudioPitchBend.UserPitch;

            // Once within 0.01 of the adjusted target, it snaps straight to m_WantPitch. That
            // makes the values equal, so the outer check skips the next frames.
            if( Mathf.Abs( diff ) < 0.01f )
            {
                m_AudioPitchBend.UserPitch = m_WantPitch;
            }
            else
            {
                if ( diff > 0 )
                {
                    m_AudioPitchBend.UserPitch += Time.deltaTime * ( 1.0f / m_TimeToFadePitchChangeOver );

                    if ( m_AudioPitchBend.UserPitch > m_WantPitch )
                    {
                        m_AudioPitchBend.UserPitch = m_WantPitch;
                    }
                }
                else
                {
                    m_AudioPitchBend.UserPitch -= Time.deltaTime * ( 1.0f / m_TimeToFadePitchChangeOver );

                    if ( m_AudioPitchBend.UserPitch < m_WantPitch )
                    {
                        m_AudioPitchBend.UserPitch = m_WantPitch;
                    }
                }
            }
        }

        if(SECTR_AudioSystem.System != null && m_InitCuesByNameDone == false)
        {
            m_InitCuesByNameDone = true;
            SECTR_AudioSystem.System.InitCuesByName(ref m_CuesByName);
        }

        // Because the countdown is gated on the speech no longer being Active, the 1 to 3 second
        // delay only starts after the speech has ended.
        if ( m_PlayAcknowledge && m_CorpSpeechInstance.Active == false )
        {
            m_PlayAcknowledgeTimer -= Time.deltaTime;
            if ( m_PlayAcknowledgeTimer < 0 )
            {
                // This needs m_CorpSpeech to hold an entry at the GenericBanterAffirmitive index. Unlike
                // PlayCorpSpeech, there is no bounds check here.
                m_CorpSpeechInstance = SECTR_AudioSystem.Play( m_CorpSpeech[(int)CorpAudio.GenericBanterAffirmitive], transform, Vector3.zero, false );
                if ( m_CorpSpeechStartBeep != null )
                {
                    SECTR_AudioSystem.Play( m_CorpSpeechStartBeep, transform, Vector3.zero, false );
                }
                m_PlayAcknowledge = false;
            }
        }

		// The master volume is rewritten on every frame while playing, so any other value written
		// to m_AudioMaster.UserVolume is replaced by 0 or 1 here.
		if ( Application.isPlaying )
		{
			if( DebugOptions.Get().m_NoAudio == true )
			{
				m_AudioMaster.UserVolume = 0.0f;
			}
			else
			{
				m_AudioMaster.UserVolume = 1.0f;
			}
		}
    }

    /// <summary>
    /// With no current state the index is -1, so it starts at the first entry, login. From credits
    /// (index 5), (5 + 1) % 6 wraps back to 0.
    /// </summary>
    public void DebugCycleMusicState()
    {
        int stateIdx = m_CurrentMusicState != null ? m_AllMusicStates.IndexOf( m_CurrentMusicState ) : -1;
        SetMusicState( m_AllMusicStates[(stateIdx + 1) % m_AllMusicStates.Length] );
    }

	/// <summary>
	/// Runs once per frame until stopped. The finally block clears the handle however the routine
	/// ends, so StartGamePlayMusic can start it again.
	/// </summary>
	IEnumerator UpdateGamePlayMusicRoutine()
	{
        try
        {
            while (true)
            {
                if (m_CheckingForMuisc == false)
                {
                    try
                    {
                        // Precedence: combat, alert or the scanner sound playing picks boss or
                        // normal combat music; otherwise speculation picks stealth; otherwise
                        // idle. Any exception in this block, such as a missing register, falls
                        // back to idle.
                        RegisterAICombatStates aiRegister = RegisterAICombatStates.Get();
                        if ( aiRegister.IsAnyCorporateInCombatMode || aiRegister.IsAnyCorporateInAlertMode ||
                            m_CuesByName[GameHUD.ScannerMessageSound].IsPlaying())
                        {
                            bool bossInCombat = false;
                            // Null register entries are skipped, and the first boss found in
                            // combat mode is enough to choose boss music.
                            for ( int i = 0; i < aiRegister.m_CorporateAIRegister.Count; i++ )
                            {
                                if (aiRegister.m_CorporateAIRegister[i] == null )
                                    continue;
                                if(aiRegister.m_CorporateAIRegister[i].IsBoss )
                                {
                                    if(aiRegister.m_CorporateAIRegister[i].IsInCombatMode)
                                    {
                                        bossInCombat = true;
                                        break;
                                    }
                                }
                            }

                            if( bossInCombat == true )
                            {
                                SetMusicState(m_BossCombatMusicState);
                            }
                            else
                            {
                                SetMusicState(m_CombatCueMusicState);
                            }

                            m_LastCombatTime = UnityEngine.Time.time;
                        }
                        else
                        {
                            if( aiRegister.IsAnyCorporateInSpeculationMode )
                            {
                                SetMusicState(m_StealthCueMusicState);
                            }
                            else
                            {
                                SetMusicState(m_IdleMusicState);
                            }
                        }
                    }
                    catch
                    {
                        SetMusicState(m_IdleMusicState);
                    }
                }
                else
                {
                    //if we are checking for idle, fallback to combat if no coop registers detected combat (timeout is in aiRegister script
                    RegisterAICombatStates aiRegister = RegisterAICombatStates.Get();
                    // This branch only acts while idle music is not the current state. It has no
                    // boss check and no try/catch, and it keeps the current state when nothing
                    // applies; an exception here ends the coroutine.
                    if (!AudioManager.Get().IsMusicPlaying(AudioManager.Get().m_IdleMusicState))
                    {
                        if (aiRegister.IsAnyCorporateInCombatMode || aiRegister.IsAnyCorporateInAlertMode ||
                            m_CuesByName[GameHUD.ScannerMessageSound].IsPlaying())
                        {
                            SetMusicState(m_CombatCueMusicState);
                        }
                        else
                        {
                            if (aiRegister.IsAnyCorporateInSpeculationMode)
                            {
                                SetMusicState(m_StealthCueMusicState);
                            }
                        }

                        m_LastCombatTime = UnityEngine.Time.time;
                    }
                }

                // Yielding null makes the decision repeat once per frame.
                yield return null;
            }
        }
        finally
        {
            m_GamePlayMusicRoutine = null;
        }
	}

    #region Audio playing

    /// <summary>
    /// Returns a random delay in seconds from the group's interval, or -1 for any group other than
    /// Civs and Corporate.
    /// </summary>
    public float GetTimeForNextOneShot( GroupID m_Group )
    {
        switch ( m_Group )
        {
            case GroupID.Civs:
                return UnityEngine.Random.Range( m_CivilianOneShotInterval.x, m_CivilianOneShotInterval.y );
            case GroupID.Corporate:
                return UnityEngine.Random.Range( m_CorpsOneShotInterval.x, m_CorpsOneShotInterval.y );
            default:
                return -1;
        }
    }

    /// <summary>
    /// Weighted pick. Example: weights 1 and 3 give a total of 4; with r = 2.5 the running sum is 1
    /// after the first cue (not above r) and 4 after the second, so the second is chosen. Null
    /// entries add nothing and can never be chosen. If every weight is zero the total is zero and
    /// null is returned.
    /// </summary>
    SECTR_AudioCue getRandomCueFromList(List<SECTR_AudioCue> _oneShots)
    {
        if(_oneShots == null || _oneShots.Count == 0)
            return null;

        SECTR_AudioCue cue = null;

        float total = 0.0f;
        for ( int i = 0; i < _oneShots.Count; i++ )
        {
            if ( _oneShots[i] != null )
                total += _oneShots[i].PlayProbability;
        }

        float r = UnityEngine.Random.value * total;
        float rSoFar = 0.0f;
        for ( int i = 0; i < _oneShots.Count; i++ )
        {
            if ( _oneShots[i] != null )
                rSoFar += _oneShots[i].PlayProbability;

            if ( rSoFar > r )
            {
                cue = _oneShots[i];
                break;
            }
        }

        return cue;
    }
    /// <summary>
    /// Out-of-range values are ignored. A request made while a speech is still active is dropped,
    /// not queued. On success the speech plays attached to transform, the start beep plays if
    /// assigned, and the acknowledgement is armed.
    /// </summary>
    public void PlayCorpSpeech( Transform transform, CorpAudio _audio )
    {
        if ( m_CorpSpeech == null || (int)_audio >= m_CorpSpeech.Length )
            return;

        SECTR_AudioCue corpSpeechCue = m_CorpSpeech[(int)_audio];

        if ( corpSpeechCue != null && !m_CorpSpeechInstance.Active )
        {
            m_CorpSpeechInstance = SECTR_AudioSystem.Play( corpSpeechCue, transform, Vector3.zero, false );
            if( m_CorpSpeechStartBeep != null )
            {
                SECTR_AudioSystem.Play( m_CorpSpeechStartBeep, transform, Vector3.zero, false );
            }

            //play an aknoledged after a set delay
            m_PlayAcknowledge = true;
            m_PlayAcknowledgeTimer = UnityEngine.Random.Range( 1.0f, 3.0f );
        }
    }

    /// <summary>
    /// Groups other than Civs and Corporate play nothing, as does a list that yields no cue.
    /// </summary>
    public void PlayOneShot(Transform transform, GroupID m_Group)
    {
        SECTR_AudioCue randomCue = null;
        switch(m_Group)
        {
		    case GroupID.Civs:
                randomCue = getRandomCueFromList(m_CivilianOneShots);
                break;
            case GroupID.Corporate:
                randomCue = getRandomCueFromList(m_CorpsOneShots);
                break;
        }

        if(randomCue != null)
        {
            SECTR_AudioSystem.Play(randomCue, transform, Vector3.zero, true);
        }
    }

    /// <summary>
    /// Plays at the origin with no attachment. A null cue is ignored.
    /// </summary>
    public void Play( SECTR_AudioCue cue )
    {
        if( cue != null )
        {
            SECTR_AudioSystem.Play( cue, default(Vector3), false );
        }
    }

    /// <summary>
    /// Unlike the other overloads, this one passes the cue through without a null check and hands
    /// back the instance so the caller can stop it.
    /// </summary>
    public void Play( SECTR_AudioCue cue, out SECTR_AudioCueInstance instance )
    {
        instance = SECTR_AudioSystem.Play( cue, Vector3.zero, false );
    }

    public void Play( SECTR_AudioCue cue, Vector3 position )
    {
        if( cue != null )
        {
            SECTR_AudioSystem.Play( cue, position, false );
        }
    }

    #endregion

	/// <summary>
	/// With an argument, reports whether that state is the selected one; with none, whether any
	/// state is selected. It reflects the selection only, not whether sound is audible.
	/// </summary>
	public bool IsMusicPlaying( CueMusicState musicAudioCueState = null )
	{
        return ( musicAudioCueState != null && m_CurrentMusicState == musicAudioCueState )
			|| ( musicAudioCueState == null && m_CurrentMusicState != null );
	}

    #region Volume
    /// <summary>
    /// Writes the bus volume directly. FadeVolumeRoutine calls this and SetSFXVolume on every frame
    /// of a fade.
    /// </summary>
    internal void SetMusicVolume(float p)
    {
        if(m_AudioMusic != null)
            m_AudioMusic.UserVolume = p;
    }

    /// <summary>
    /// Applies the same volume to both SFX buses. The null check covers m_AudioSFX only.
    /// </summary>
    internal void SetSFXVolume(float p)
    {
        if(m_AudioSFX == null)
            return;

        m_AudioSFX.UserVolume = p;
        m_AudioSFXNonPitchable.UserVolume = p;
    }

    internal bool SFXMuted()
    {
        return m_AudioSFX.Muted;
    }

    /// <summary>
    /// Mutes only m_AudioSFX; the non-pitchable SFX bus is not touched.
    /// </summary>
    internal void MuteSFX(bool muted)
    {
        m_AudioSFX.Muted = muted;
    }

    internal void SetDialogueVolume(float p)
    {
        if(m_AudioSFXDialogue != null)
            m_AudioSFXDialogue.UserVolume = p;
    }

	/// <summary>
	/// musicVolume and sfxVolume are multipliers of the user-option volumes. Example: a user music
	/// volume of 0.8 with musicVolume 0.5 fades the music bus to 0.4. The fade starts from the
	/// buses' current volumes, any pending callback is completed first, and a fade already in
	/// progress restarts its timer toward the new target.
	/// </summary>
	public void FadeVolume( float time, float musicVolume, float sfxVolume, IFadeVolumeCallback callback = null )
	{
        m_FadeTime = time;
        m_FadeTimer = 0.0f;

        m_FromMusicVolume = AudioManager.Get().m_AudioMusic.UserVolume;
        m_FromSFXVolume = AudioManager.Get().m_AudioSFX.UserVolume;

        m_ToMusicVolume = musicVolume;
        m_ToSFXVolume = sfxVolume;

        m_RevertVolume = false;

        SetIFadeVolumeCallback( callback );

        if ( m_FadeRoutine == null )
        {
            m_FadeRoutine = StartCoroutine( FadeVolumeRoutine() );
        }
	}

    /// <summary>
    /// Aims at the user-option volumes themselves. The To fields are filled in, but with
    /// m_RevertVolume set, ToMusicVolume and ToSFXVolume multiply the options by 1 instead.
    /// </summary>
    public void RevertFadeVolume( float time, IFadeVolumeCallback callback = null )
    {
        m_FadeTime = time;
        m_FadeTimer = 0.0f;

        m_FromMusicVolume = AudioManager.Get().m_AudioMusic.UserVolume;
        m_FromSFXVolume = AudioManager.Get().m_AudioSFX.UserVolume;

        m_ToMusicVolume = DebugOptions.Get().m_UserOptions.m_MusicVolumeNew;
        m_ToSFXVolume = DebugOptions.Get().m_UserOptions.m_SfxVolumeNew;

        m_RevertVolume = true;

        SetIFadeVolumeCallback( callback );

        if ( m_FadeRoutine == null )
        {
            m_FadeRoutine = StartCoroutine( FadeVolumeRoutine() );
        }
    }

    /// <summary>
    /// Firing the replaced callback first ensures every callback is told once, even when its fade
    /// is cut short.
    /// </summary>
    void SetIFadeVolumeCallback( IFadeVolumeCallback callback )
    {
        if ( m_IFadeVolumeCallback != null )
        {
            m_IFadeVolumeCallback.FadeVolumeComplete();
        }

        m_IFadeVolumeCallback = callback;
    }

    /// <summary>
    /// Lerps both buses by m_FadeTimer / m_FadeTime each frame. With a time of zero or less the
    /// loop never runs: the volumes stay as they are and only the callback fires.
    /// </summary>
    public IEnumerator FadeVolumeRoutine()
    {
        try
        {
            while(m_FadeTimer < m_FadeTime)
            {
                // Clamping makes the last frame land exactly on a ratio of 1, so the buses finish
                // on the target.
                m_FadeTimer += Time.deltaTime; if(m_FadeTimer > m_FadeTime)
                    m_FadeTimer = m_FadeTime;
                // Targets are recomputed each frame from the user options, so changing an option
                // mid-fade moves the destination.
                SetMusicVolume( Mathf.Lerp( m_FromMusicVolume, ToMusicVolume(), m_FadeTimer / m_FadeTime ) );
                SetSFXVolume( Mathf.Lerp( m_FromSFXVolume, ToSFXVolume(), m_FadeTimer / m_FadeTime ) );
                yield return null;
            }

            if ( m_IFadeVolumeCallback != null )
            {
                m_IFadeVolumeCallback.FadeVolumeComplete();
                m_IFadeVolumeCallback = null;
            }
        }
        finally
        {
            m_FadeRoutine = null;
        }
    }

    /// <summary>
    /// Example: a music option of 0.6 and m_ToMusicVolume of 0.5 gives 0.3 for a normal fade, and
    /// 0.6 when reverting.
    /// </summary>
    float ToMusicVolume()
    {
        return DebugOptions.Get().m_UserOptions.m_MusicVolumeNew * ( m_RevertVolume == false ? m_ToMusicVolume : 1.0f );
    }

    float ToSFXVolume()
    {
        return DebugOptions.Get().m_UserOptions.m_SfxVolumeNew * ( m_RevertVolume == false ? m_ToSFXVolume : 1.0f );
    }

    #endregion

    /// <summary>
    /// Clearing the handles lets the Start* and fade methods start fresh coroutines after the
    /// component is enabled again.
    /// </summary>
    void OnDisable()
    {
        m_FadeRoutine = null;
	    m_GamePlayMusicRoutine = null;
    }

    /// <summary>
    /// Pairs a music cue with the clip index and time to resume from. AudioManager only switches
    /// between these through SetMusicState.
    /// </summary>
    public class CueMusicState
    {
        SECTR_AudioCueInstance m_MusicInstance;

        public CueMusicState( SECTR_AudioCue audioCue )
        {
            AudioCue = audioCue;
        }

        public SECTR_AudioCue AudioCue { get; private set; }
        public float Time { get; set; }
        public int ClipIndex { get; set; }

        public SECTR_AudioCueInstance MusicInstance { get { return m_MusicInstance; } }

        /// <summary>
        /// Takes the clip index from the cue and the playback time from this state's last music
        /// instance. A state with no cue keeps its old values.
        /// </summary>
        public void SaveState()
        {
            if( AudioCue == null )
                return;

            ClipIndex = AudioCue.ClipIndex;
            Time = MusicInstance.TimeSeconds;
        }

        /// <summary>
        /// Makes the next ResumeMusic start at the first clip from time zero.
        /// </summary>
        public void Reset()
        {
            Time = 0f;
            ClipIndex = 0;
        }

        public void SetVolume( float volume )
        {
            m_MusicInstance.Volume = volume;
        }

        /// <summary>
        /// NextClipIndex is set before PlayMusic so the cue starts on the saved clip; the new
        /// instance is then moved to the saved time.
        /// </summary>
        public void ResumeMusic()
        {
            AudioCue.NextClipIndex = ClipIndex;
            m_MusicInstance = SECTR_AudioSystem.PlayMusic( AudioCue );
            m_MusicInstance.TimeSeconds = Time;
        }

        public void Stop( bool immediately )
        {
            MusicInstance.Stop( immediately );
        }
    }

    /// <summary>
    /// Uses the static instance to host the coroutine, so it needs Start to have run. Each call
    /// plays its own ten-second alarm at pos.
    /// </summary>
    public static void PlayAlarmSound(Vector3 pos)
    {
        _instance.StartCoroutine(SirenFor(10, pos));
    }

    /// <summary>
    /// Plays the reinforcements alarm at pos, waits time seconds, then stops that instance without
    /// forcing an immediate stop.
    /// </summary>
    static IEnumerator SirenFor(float time, Vector3 pos)
    {
        var cueInst = SECTR_AudioSystem.Play(Get().m_ReinforcementsAlarm, pos, true);
        yield return new WaitForSeconds(time);
        cueInst.Stop(false);
    }

}
