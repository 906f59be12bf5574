using UnityEngine.Networking;

/// <summary>
/// The values are fixed numbers, so do not renumber existing entries; add new ones at the end of
/// their block.
/// </summary>
public enum EventMessageType
{
	// Core
	GUN_OUT                                 = 0,
	SHOT_FIRED                              = 1,
	NOISE_DANGER_LOUD                       = 2,
	PERSON_SHOT                             = 3,
	PERSON_KILLED                           = 4,
	BEEN_SHOT                               = 5,
	RESIST_ARREST                           = 6,
	DRAW_FIRE                               = 7,
	DRAW_FIRE_STOP                          = 8,
	TRESSPASS_SHOOT_ON_SIGHT                = 9,
	MARKER_DANGEROUS                        = 10,
	STEALTH_OFF                             = 11,
	STEALTH_ON                              = 12,
	ENTER_SECURE_AREA                       = 13,
	SUSPICION_HIGH                          = 14,
	SUSPICION_MID                           = 15,
	SUSPICIOUS_DISTRACTION                  = 16,
	DEAD_BODY                               = 17,
	EXPLOSION                               = 18,
	THROW_SOMETHING                         = 19,
	MARKER_SUSPICIOUS                       = 20,
	DOOR_NOISE								= 21,
	HACKING_NOISE							= 22,

	// Other
	FUNCTIONAL                              = 100,
	WEAPON_EMPTY                            = 101,
	KILLED                                  = 102,
	DEFERRED_CLEANUP                        = 103,
	ANIM_FINISHED                           = 104,
	ANIM_EVENT                              = 105,
	COVER_DESTROYED                         = 106,
	FOLLOWER_BUSY                           = 107,
	/// <summary>
	/// The name is spelled this way. Renaming it changes every reference to it.
	/// </summary>
	FOLOOWER_FINISHED                       = 108,
	SQUAD_MEMBER_ENTERS_COMBAT              = 109,
	SQUAD_MEMBER_STARTS_SEARCH              = 110,
	KNOCKEDBACK                             = 111,
	STUNNED                                 = 112,
	WEAPON_CHANGED                          = 113,
	SHUNTED                                 = 114,
	/// <summary>
	/// This is a real code in the range, so handlers must ignore it explicitly rather than by
	/// default.
	/// </summary>
	IGNORE_THIS_MESSAGE                     = 115,
	INVESTIGATION_REQUIRED                  = 116,
	ACTION_SHOOT_AT_POS                     = 117,
	ACTION_SHOOT_AT_POS_SUPPRESSION         = 118,
	ACTION_SHOOT_AT_TRANSFORM               = 119,
	ACTION_STOP                             = 120,
	ACTION_NAVIGATION_ARRIVED               = 121,
	ACTION_CHANGE_COVER                     = 122,
	ACTION_CHANGE_COVER_SPRINT              = 123,
	ACTION_CHANGE_OFFSET                    = 124,
	ACTION_BLOCKED_BY_LOCKED_DOOR           = 125,
	ACTION_EXIT_VEHICLE                     = 126,
	ACTION_ARREST_FINISHED                  = 127,
	ACTION_ARREST_GOTOPOINT                 = 128,
	ACTION_ARRESTED_FINISHED                = 129,
	ACTION_POSITION_IN_QUEUE_CHANGED        = 130,
	ACTION_TELL_MINIONS_TO_GUARD            = 131,
	ACTION_NEED_TO_INVESTIGATE              = 132,
	ACTION_NEED_TO_INVESTIGATE_NOISE        = 133,
	ACTION_NEED_TO_INVESTIGATE_AREA         = 134,
	ACTION_NEED_TO_INVESTIGATE_BODY         = 135,
	ACTION_BEEN_INVESTIGATED                = 136,
	ACTION_MECH_STOP_AND_SHOOT              = 137,
	ACTION_FOLLOWER_STOPPED_FOLLOWING       = 138,
	ACTION_ABOUT_TO_FLEE                    = 139,
	ACTION_YOUR_CAR_EXPLODED                = 140,
	ACTION_CHANGE_WEAPON                    = 141,
	ACTION_PUT_WEAPON_AWAY                  = 142,
	ACTION_REVIVE                           = 143,
	ACTION_REVIVE_SPRINT                    = 144,
	ACTION_REVIVED                          = 145,
	ACTION_SLAP_ARRESTEE                    = 146,
	ACTION_ARRESTEE_SLAPPED                 = 147,
	ACTION_SUPPRESSED						= 148,
	ACTION_IGNORE							= 149,
	ACTION_IN_SMOKE							= 150,
	ACTION_TALKER_ARRIVED					= 151,
	ACTION_TALKER_STOPPED					= 152,
	ACTION_GRENADE_INCOMING					= 153,
	ACTION_DEAF_AND_SILENT					= 154,
	ACTION_START_PRESHOOT					= 155,
	ACTION_IS_RETURN_TO_BASE_BLOCKED		= 156,
	ACTION_STOP_SHOOT						= 157,
	ACTION_DOOR_NEEDS_POWER					= 158
}
