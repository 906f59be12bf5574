/*
 * Plays an entity's weapon reload on the upper-body layer. On push it halts locomotion, sets the
 * Reloading flag and clears aim. Update waits for the aim blend to reach zero, then triggers the
 * reload animation and sound. The state ends when a "ReloadFinished" animation event arrives or a
 * backup timer runs out; entities with RestrictedAnims skip the animation and rely only on the
 * timer. On a server, start and finish are sent to clients by RPC, and pure clients count the
 * timer down but never end the state from it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateReload : State
{
	private Weapon m_Weapon;

	private bool m_Reloaded;

	private bool m_AnimTriggered;

	/// <summary>
	/// Fallback timeout in seconds: 5.1 by default, 8 when a weapon is known, 0.5 under the
	/// NoReload editor flag.
	/// </summary>
	private float m_BackupTimer = 5.1f;

	/// <summary>
	/// Multiplier sent to the animator as m_APReloadSpeed; taken from the weapon when one is found.
	/// </summary>
	private float m_ReloadSpeed = 1f;

	private float m_TimeTriggered;

	/// <summary>
	/// Reload sound handle; DoPop stops it if it is still playing.
	/// </summary>
	private SECTR_AudioCueInstance m_ReloadSfx;

	public StateReload(Transform _owner, Weapon _weapon = null) : base(_owner, true, 0f)
	{
		if (NetworkServer.active)
		{
			this.m_AIEntity.CallRpcIDStateReload(this.m_NID, (_weapon != null) ? _weapon.GetWeaponType() : WeaponType.None);
			this.m_Networked = true;
		}
		this.m_Layer = StateLayer.UPPERBODY;
		this.m_TimeTriggered = Time.timeSinceLevelLoad;
		// Without an explicit weapon, the entity's current weapon is used.
		if (_weapon == null && this.m_AIEntity != null)
		{
			this.m_Weapon = this.m_AIEntity.GetWeapon();
		}
		else
		{
			this.m_Weapon = _weapon;
		}
		if (this.m_Weapon != null)
		{
			this.m_ReloadSpeed = this.m_Weapon.GetReloadSpeed();
			this.m_BackupTimer = 8f;
		}
		this.m_AnimTriggered = false;
	}

	/// <summary>
	/// Only logs in debug mode; replacement does not change reload progress.
	/// </summary>
	public override void OnReplaced(State _state)
	{
		float num = Time.timeSinceLevelLoad - this.m_TimeTriggered;
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(string.Concat(new object[]
			{
				this.GetName(),
				" OnReplaced by ",
				_state,
				" age ",
				num
			}));
			Debug.LogError(string.Concat(new object[]
			{
				this.GetName(),
				" State Reload replaced by ",
				_state.GetName(),
				" age ",
				num
			}));
		}
	}

	public override void OnPush()
	{
		if (this.m_AIEntity.m_Locomotion != null)
		{
			this.m_AIEntity.m_Locomotion.Stop(true, this, false);
		}
		this.m_AIEntity.SetMoveSpeed(0f, false);
		// The NoReload editor flag shortens the timeout to 0.5 and skips the Reloading flag, aim
		// clearing and weapon checks.
		if ((this.m_AIEntity.m_EditorFlags & EntityEditorFlags.NoReload) != 0)
		{
			this.m_BackupTimer = 0.5f;
		}
		else
		{
			this.m_AIEntity.m_Flags |= EntityFlags.Reloading;
			if (!this.m_AIEntity.m_Dead && this.m_AIEntity.m_Concious)
			{
				this.m_AIEntity.ClearAim();
				// A live, conscious entity with no weapon ends the state immediately.
				if (this.m_AIEntity.GetWeapon() == null)
				{
					Debug.LogFormat("{0} has no weapon for reload, force stop {1}", new object[]
					{
						this.m_AIEntity.name,
						base.GetType().Name
					});
					this.ForceStop(false);
				}
			}
			else
			{
				Debug.LogError(this.m_Owner.name + "  state reload pushed but dead or unconscious");
			}
		}
	}

	/// <summary>
	/// Clears the Reloading flag and logs an error if a live, conscious, non-Resistance entity pops
	/// without finishing. It also stops any playing reload sound.
	/// </summary>
	protected override void DoPop()
	{
		this.m_AIEntity.m_Flags &= ~EntityFlags.Reloading;
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(this.m_Owner.name + " Statereload pop");
		}
		if (!this.m_Reloaded && !this.m_AIEntity.m_Dead && this.m_AIEntity.m_Concious && this.m_AIEntity.m_Group != GroupID.Resistance)
		{
			this.LogError(" popping state reload without reloading " + this.GetName());
		}
		if (this.m_ReloadSfx.Active)
		{
			this.m_ReloadSfx.Stop(false);
		}
	}

	public override bool OnResume(State _state)
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			float num = Time.timeSinceLevelLoad - this.m_TimeTriggered;
			this.Log(string.Concat(new object[]
			{
				this.GetName(),
				" OnResume by ",
				_state,
				" age ",
				num
			}));
			Debug.LogError(string.Concat(new object[]
			{
				this.GetName(),
				" State Reload OnResume by ",
				_state.GetName(),
				" age ",
				num
			}));
		}
		return true;
	}

	public override string ExtraDebugInfo()
	{
		float num = Time.timeSinceLevelLoad - this.m_TimeTriggered;
		return string.Concat(new object[]
		{
			" age: ",
			num,
			" triggered anim ",
			this.m_AnimTriggered
		});
	}

	public override bool HandleMessage(Message _msg)
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			float num = Time.timeSinceLevelLoad - this.m_TimeTriggered;
			this.Log(string.Concat(new object[]
			{
				this.m_Owner.name,
				" received message type ",
				_msg.m_Type,
				" string ",
				_msg.m_String,
				" ",
				this.GetName(),
				" ",
				num
			}));
		}
		// The animation's finish event completes the reload. On a server, clients are told by RPC
		// first. m_Reloaded is set before ForceStop so DoPop does not report an unfinished reload.
		if (_msg.m_Type == EventMessageType.ANIM_EVENT && _msg.m_String == "ReloadFinished")
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(this.m_Owner.name + " Statereload exit from ANIM FINISHED message");
			}
			if (NetworkServer.active)
			{
				this.m_AIEntity.CallRpcReloadClip(this.m_NID, false, this.m_Weapon.GetWeaponType());
			}
			this.m_Reloaded = true;
			this.ForceStop(false);
			return true;
		}
		// WEAPON_EMPTY arriving mid-reload is counted as handled and returns true, so this state
		// absorbs it.
		if (_msg.m_Type == EventMessageType.WEAPON_EMPTY)
		{
			_msg.m_Handled++;
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(string.Concat(new object[]
				{
					_msg.m_Type,
					"WHILE RELOADING received message type ",
					_msg.m_Type,
					" string ",
					_msg.m_String,
					" ",
					this.GetName()
				}));
			}
			return true;
		}
		return false;
	}

	public override bool Update()
	{
		// RestrictedAnims entities get no animation: the timer alone finishes the reload, and only
		// on the server or in single play.
		if ((this.m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims) != AIAbilities.None)
		{
			this.m_BackupTimer -= Time.deltaTime;
			// Pure clients keep the state alive; the server's RPC decides when it ends.
			if (NetworkClient.active && !NetworkServer.active)
			{
				return true;
			}
			if (this.m_BackupTimer <= 0f)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(this.m_Owner.name + " Statereload exit from timer for flying drone");
				}
				this.m_AIEntity.ReloadFinished(this.m_NID);
				this.m_Reloaded = true;
				return false;
			}
			return true;
		}
		// After the animation starts, the timer is a backup in case the finish event never
		// arrives.
		if (this.m_AnimTriggered)
		{
			this.m_BackupTimer -= Time.deltaTime;
			if (NetworkClient.active && !NetworkServer.active)
			{
				return true;
			}
			if (this.m_BackupTimer <= 0f)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(this.m_Owner.name + " Statereload exit from timer");
				}
				if ((this.m_AIEntity.m_EditorFlags & EntityEditorFlags.NoReload) != 0)
				{
					Debug.LogError(this.m_Owner.name + " Statereload exit from timer", this.m_Owner);
				}
				this.m_AIEntity.ReloadFinished(this.m_NID);
				this.m_Reloaded = true;
				return false;
			}
		}
		else if (this.m_AIEntity.m_AimBlend == 0f && !this.m_AIEntity.m_Dead && this.m_AIEntity.m_Concious && this.m_AIEntity.GetWeapon() != null)
		{
			this.m_AnimTriggered = true;
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(this.m_Owner.name + " state " + this.GetName() + "  anim state reload pushed");
			}
			SECTR_AudioCue sECTR_AudioCue = null;
			// The sound is chosen by weapon class; other classes reload silently.
			switch (this.m_AIEntity.GetWeapon().GetClass())
			{
			case WeaponClass.OneHand:
				sECTR_AudioCue = AudioManager.Get().m_ReloadPistol;
				break;
			case WeaponClass.TwoHand:
				sECTR_AudioCue = AudioManager.Get().m_ReloadTwoHandWeapon;
				break;
			case WeaponClass.Heavy:
				sECTR_AudioCue = AudioManager.Get().m_ReloadHeavyWeapon;
				break;
			}
			if (sECTR_AudioCue != null)
			{
				this.m_ReloadSfx = SECTR_AudioSystem.Play(sECTR_AudioCue, this.m_Owner.position, false);
			}
			this.m_Owner.GetComponent<AIEntity>().SetAnimTrigger(AIEntity.m_APReload, false);
			this.m_Owner.GetComponent<AIEntity>().SetAnimValueFloat(AIEntity.m_APReloadSpeed, this.m_ReloadSpeed, false);
		}
		else if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(string.Concat(new object[]
			{
				this.m_Owner.name,
				"  ",
				this.GetName(),
				"  reload waiting for aim? ",
				this.m_AIEntity.m_AimBlend,
				" dead ",
				this.m_AIEntity.m_Dead,
				" m_AIEntity.m_Concious ",
				this.m_AIEntity.m_Concious,
				" m_AIEntity.GetWeapon() ",
				(!(this.m_AIEntity.GetWeapon() != null)) ? "null" : this.m_AIEntity.GetWeapon().m_Physical.name
			}));
		}
		// Losing the weapon mid-reload ends the state. This check is reached on the animated path
		// but not on the RestrictedAnims path, which returns earlier.
		if (this.m_AIEntity.GetWeapon() == null)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(" Stop Reloading because we no longer have a weapon, we started with weapon" + this.m_Weapon);
			}
			return false;
		}
		return true;
	}
}
