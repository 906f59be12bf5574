/*
 * Decides what an AI entity can see and where it should take cover. HasLOS checks blindness and
 * smoke, range, field of view and a physics cast, and when an enemy is seen it also updates the
 * faction's last-seen position, the wanted state and the target's witness callback.
 * GetNearestTarget, GetTarget and GetTargetList pick enemies from GetMyEnemiesNearby, ranking them
 * by distance, with a discount for m_DrawFire. GetCover and GetCoverForEnemyAt walk the connected
 * cover candidates and keep the highest-scoring free node. ScoreCover and ScoreCoverForPosition
 * add a travel bonus and call ScoreCoverForEnemyAt for each threat. A shared ms_SearchID makes
 * sure each node is scored at most once per search.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//=====================================================================
public partial class AIEntity : NetworkBehaviour , IVisibility, Abilities.IAbilitiesToAllowQuery, IStunable, IPickupHandler,IDespawnInstadOfTeleport, UID.IInputActionQuery, IEffectCanHazSome, Talkable.IGetBribeAmount, ISendRemoveMessages, IMessageHandler, IRespawnable, ILoadSave, ValueListener, IEntityUi, ITrackerIconQuery, ITrackerQuery, UIEntityInfo.IInfoProvider
{
	//---------------------------------------------------------------------------------
	public bool HasLOS(Transform target, float _range, float _fovRadians, bool _useSphere = false, bool _overHead = false, bool _forShooting = false, bool _performCoverCheck = false)
	{
		// A blind entity, or one standing in smoke, sees nothing, whatever the target or the
		// range.
		if ( m_UID.m_IsInSmoke || m_UID.m_IsBlind )
			return false;

		//gameObject npc
		Vector3 myPos = transform.position + Vector3.up * (_forShooting == false ? m_EyeOffsetHeightFromFloor : m_EyeOffsetHeightFromFloorForShoot);

		//target npc
		Vector3 targetPos = target.position;
		AIEntity AIEntity = target.GetComponent<AIEntity>();
		if (AIEntity != null) 
		{
			// The cover test only applies when this entity is not controllable and the caller asks
			// for it. It is judged from this entity's eye or shooting height, toward the target.
			if ( !m_IsControllable )
			{
				if ( _performCoverCheck && AIEntity.IsInCover(myPos) )
				{
					if (DebugOptions.ms_DebugEnabled)
						Log(this +" has NOLOS due to target "+AIEntity+" is in cover "+_overHead+" fov "+_fovRadians + Utils.GetStackTrace(4));
					return false;
				}
			}

			// The point aimed at on an AI target is its eye height when looking over head, and
			// otherwise the middle of its physics capsule.
			if (_overHead)
				targetPos.y += AIEntity.m_EyeOffsetHeightFromFloor;
			else
				targetPos.y += target.GetComponent<AIEntity>().GetPhysicsCapsuleHeight() * 0.5f ;

			if (AIEntity.m_IgnoreMe || AIEntity.m_UID.m_IsInSmoke)
				return false;
		}
		else
		{
			//cctv cameras are spherecolliders with core the same size as we can't aim low enough to see them
			SphereCollider s = target.GetComponent<SphereCollider>();
			// A CCTV camera is aimed at the centre of its sphere collider instead of its transform
			// position.
			if( s && target.GetComponent<CctvCamera>() != null)
			{
				targetPos = s.bounds.center;
			}
		}

		Vector3 toTarg = targetPos - myPos;
		float distToTarg = toTarg.magnitude;
		// The range is measured from this entity's eye point to the chosen target point, not
		// between the two feet positions.
		if (distToTarg > _range)
			return false;
	
		toTarg.Normalize();
		// Despite its name, this holds the cosine of the angle to LookForward. The clamp keeps
		// Acos away from NaN when rounding pushes the dot product just outside [-1, 1].
		float angleradians = Vector3.Dot(toTarg, LookForward);
		angleradians = Mathf.Clamp(angleradians, -1f, 1f);
		float yaw = Mathf.Acos(angleradians);
		// The FOV is a half-angle measured from forward. For example, a dot of 0.5 gives a yaw of
		// about 1.047 rad, which fails a _fovRadians of 0.785.
		if (yaw > _fovRadians)
			return false;

		if (DebugOptions.ms_DebugEnabled)
			Log("hasLOS? to " + target.name + " pass range and fov check dist " + distToTarg + "/" + _range + " yaw " + yaw + "/" + _fovRadians);

		RaycastHit hit;
		Ray ray = new Ray( myPos, toTarg);
		bool _hit = false;

		if (_useSphere)
		{
			// The sphere cast is shortened by its 0.2 radius so the sphere stops short of the
			// target. Anything closer than 0.2 gets a 0.01 cast, so the length never goes
			// negative.
			distToTarg = distToTarg - 0.2f;
			if (distToTarg < 0)
			{
				distToTarg = 0.01f;
			}
			// AIWorld.m_ShootMaskNoPeople is used for both casts, so only hits on that mask can
			// block sight.
			_hit = Physics.SphereCast(ray, 0.2f, out hit, distToTarg, AIWorld.m_ShootMaskNoPeople);
		}
		else
		{
			_hit = Physics.Raycast(ray, out hit, distToTarg, AIWorld.m_ShootMaskNoPeople);
		}

		bool hasLOS = false;
		if (_hit)
		{
			Transform trans = hit.transform;
			
			if (DebugOptions.ms_DebugEnabled)
				Log("hasLOS? to " + target.name + " rayhit " + trans.name);

			// A hit on a DamageReciever or Selectable part is resolved to its owner. This lets a
			// hit on the target's own body part still count as reaching the target.
			if (trans.GetComponent<DamageReciever>() != null)
				trans = trans.GetComponent<DamageReciever>().m_Owner.transform;

			if (trans.GetComponent<Selectable>() != null)
				trans = trans.GetComponent<Selectable>().m_Owner;

			if( trans == target)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					VelleZo.DrawLineP(ray.origin, hit.point,Color.green, DebugLineType.GetTarget,0.5f);
					VelleZo.DrawLine(myPos + toTarg * 1f, hit.point, Color.green, DebugLineType.GetTarget);
				}
				hasLOS = true;
			}
			else 
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					VelleZo.DrawLineP(ray.origin, hit.point, Color.red, DebugLineType.GetTarget,0.5f);
					VelleZo.DrawLine(myPos + toTarg * 1f, hit.point, Color.red, DebugLineType.GetTarget);
				}
			}
		}
		else
		{
			// When nothing on the mask is hit before the target point, the path counts as clear.
			hasLOS = true;
			if (DebugOptions.ms_DebugEnabled)
			{
				VelleZo.DrawLineP(ray.origin, ray.origin + ray.direction * distToTarg, Color.green, DebugLineType.GetTarget,0.5f);
				VelleZo.DrawLineP(myPos + toTarg * 1f, targetPos, Color.magenta, DebugLineType.GetTarget,1f);
			}
			// A FlyingDroneAI needs a second cast back from the target point toward itself. Sight
			// holds only if that cast hits nothing, or hits this drone's own transform.
			if(this is FlyingDroneAI)
			{
				ray.origin = targetPos;
				ray.direction = -toTarg;
				if (_useSphere)
				{
					_hit = Physics.SphereCast(ray, 0.2f, out hit, distToTarg, AIWorld.m_ShootMaskNoPeople);
				}
				else
				{
					_hit = Physics.Raycast(ray, out hit, distToTarg, AIWorld.m_ShootMaskNoPeople);
				}
				if (_hit && DebugOptions.ms_DebugEnabled)
				{
					VelleZo.DrawLineP(ray.origin + Vector3.up * 0.03f, ray.origin + ray.direction * distToTarg + Vector3.up * 0.03f, Color.red, DebugLineType.GetTarget,0.5f);
				}
				else
				{
					VelleZo.DrawLineP(ray.origin + Vector3.up * 0.03f, ray.origin + ray.direction * distToTarg + Vector3.up * 0.03f, Color.green, DebugLineType.GetTarget,0.5f);
				}

				// If the reverse cast missed, hit has no transform, so the comparison fails and
				// hasLOS becomes !_hit, which is true.
				if( hit.transform == this.transform )
					hasLOS = true;
				else
					hasLOS = !_hit;
			}
		}

		// Sight of an enemy also updates the faction's last-seen position and wanted state, and
		// tells the seen entity it was witnessed, as a side effect, so callers that only want to
		// test sight still trigger these updates.
		if (hasLOS)
		{
			UID targetUID = target.GetComponent<UID>();
			if (targetUID != null)
			{
				if (IsEnemy(target))
				{
					// For sphere casts distToTarg here is the shortened cast length, not the true
					// distance.
					DrawLOSGameLine(targetUID, distToTarg, ray);

					FactionManager.GetFaction(m_Group).SetLastSeenEnemyPosition(this, targetUID);

					FactionManager.Get().UpdateWanted(targetUID, m_Group, target.position, 0, 0);

					AIEntity targetAI = target.GetComponent<AIEntity>();
					if (targetAI != null && targetAI.OnAddWitness != null)
						targetAI.OnAddWitness(this);
				}
			}
		}

		return hasLOS;
	}
	//---------------------------------------------------------------------------------
	public bool HasClearPath(Vector3 _dest)
	{
		// Both ends are raised 0.5 above the floor so low floor geometry does not block the cast.
		// For example, a destination 5 away on flat ground gives a 4.8 sphere cast.
		Vector3 from = this.transform.position + Vector3.up * 0.5f;
		Vector3 to = _dest + Vector3.up * 0.5f;
		Vector3 toTarg = to - from;

		float distToTarg = toTarg.magnitude;
		toTarg.Normalize();
		RaycastHit hit;
		Ray ray = new Ray(from, toTarg);
		bool _hit = false;

		distToTarg = distToTarg - 0.2f;
		if (distToTarg < 0)
		{
			distToTarg = 0.01f;
		}
		// It returns true only when the 0.2 sphere reaches the shortened length without hitting
		// the shoot mask. People are not on that mask, so they never block the path.
		_hit = Physics.SphereCast(ray, 0.2f, out hit, distToTarg, AIWorld.m_ShootMaskNoPeople);

		bool hasLOS = false;
		
		if (_hit)
		{
			VelleZo.DrawLineP(ray.origin, hit.point, Color.red, DebugLineType.Cover,0.5f);
			VelleZo.DrawLine(from + toTarg * 1f, hit.point, Color.red, DebugLineType.Cover);
		}
		else
		{
			VelleZo.DrawLineP(ray.origin, ray.origin + ray.direction * distToTarg, Color.green, DebugLineType.Cover,0.5f);
			VelleZo.DrawLineP(from + toTarg * 1f, to, Color.magenta, DebugLineType.Cover, 1f);

			hasLOS = true;
		}

		return hasLOS;
	}
	//---------------------------------------------------------------------------------
	public bool HasClearNavPath(Vector3 _source, Vector3 _dest, out Vector3 _out)
	{
		NavMeshHit hit;
		// NavMesh.Raycast returns true when the line is blocked, so res is true for an
		// unobstructed nav path. _out receives the hit position Unity reports, and the area mask
		// is passed as written.
		bool res = NavMesh.Raycast(_source, _dest, out hit, 0xFFFFFF) == false;
		_out = hit.position;

		return res;
	}
	//-------------------------------------------------------------------
	public AIEntity GetNearestTarget(Vector3 _fromPos, float range, out float _retDist)
	{
		// This ranks enemies only by distance, with no sight check. _retDist stays 9999999 and
		// null is returned when no live, conscious, non-ignored AIEntity is found.
		List< UID > eList = GetMyEnemiesNearby(range, true, null, true);
		AIEntity nearestRet = null;
		_retDist = 9999999f;
		
		foreach( UID u in eList )
		{
			AIEntity ai = u.GetComponent<AIEntity>();
			if (ai == null)
				continue;
			
			if (ai.m_Dead || ai.m_Concious == false || ai.m_IgnoreMe)
				continue;

			Vector3 dif = ai.transform.position - _fromPos;
			float dist = dif.magnitude;
			// Draw-fire targets are treated as 0.3 of their distance, so one at 20 (scored 6)
			// beats a plain enemy at 10. _retDist returns this scaled value.
			if (ai.m_DrawFire)
				dist *= 0.3f;

			if (dist < _retDist)
			{
				nearestRet = ai;
				_retDist = dist;
			}
		}

		return nearestRet;
	}
	//-------------------------------------------------------------------
	public AIEntity GetTarget(Vector3 _fromPos, float range, float fov, out AIEntity nearest,  Transform ignoreEntity = null, bool _overHeadRayCast = false)
	{
		if (m_IsControllable)
			Debug.LogError(" GetTargetList for controllable");

		nearest = null;

		// A hijacked entity picks no target, and the out value nearest is already null here.
		if (m_UID.m_IsHijacked)
			return null;

		List< UID > eList = GetMyEnemiesNearby(range, false, null, true);
		AIEntity nearestRet = null;
		float nearestDist = 9999999f;

		// Two results are tracked. nearest has no distance ceiling, while the return value must
		// also beat range. nxtdist shrinks to each accepted distance, so the return value is the
		// closest visible enemy under range.
		float nxtdist = range;

		foreach (UID u in eList)
		{
			if ( u.transform == ignoreEntity) 
				continue;
			
			AIEntity ai = u.GetComponent<AIEntity>();
			if (ai == null)
				continue;

			if (ai.m_Dead || ai.m_Concious == false || ai.m_IgnoreMe)
				continue;

			Vector3 dif = ai.transform.position - _fromPos;
			float dist = dif.magnitude;
			// Unlike GetNearestTarget, the 0.3 draw-fire discount applies only inside range, so a
			// discounted distance cannot slip a far target under the range ceiling.
			if (ai.m_DrawFire && dist < range)
				dist *= 0.3f;
			
			// Both checks cast from the eye height above _fromPos, not from this entity's own
			// position. HasLOSNoFov may run twice for the same enemy.
			if (dist < nearestDist && HasLOSNoFov(_fromPos + Vector3.up * m_EyeOffsetHeightFromFloor, ai.m_UID, _overHeadRayCast))
			{
				nearestDist = dist;
				nearest = ai;
			}

			if (dist < nxtdist && HasLOSNoFov(_fromPos + Vector3.up * m_EyeOffsetHeightFromFloor, ai.m_UID, _overHeadRayCast))
			{
				VelleZo.DrawLineP(_fromPos + Vector3.up * m_EyeOffsetHeightFromFloor, ai.transform.position + Vector3.up * ai.m_EyeOffsetHeightFromFloor, Color.yellow, DebugLineType.GetTarget, 3f);
				nearestRet = ai;
				nxtdist = dist;
			}
		}

		return nearestRet;
	}
	//-------------------------------------------------------------------
	//not actually a fan of passing the results back through a list as a return value 
	public List<AIEntity> GetTargetList(Vector3 _fromPos, float range, float fov, Transform ignoreEntity = null, bool _overHeadRayCast = false)
	{
		if (m_IsControllable)
			Debug.LogError(" GetTargetList for controllable");

		List<AIEntity> retList = new List<AIEntity>();
		List< UID > eList = GetMyEnemiesNearby(range, false, null, true);

		foreach (UID u in eList)
		{
			if ( u.transform == ignoreEntity ) 
				continue;
			
			AIEntity ai = u.GetComponent<AIEntity>();
			if (ai == null)
				continue;
			if (ai.m_Dead || ai.m_Concious == false || ai.m_IgnoreMe)
				continue;

			// Enemies whose Corporate suspicion is below 0.01 are left out, even if they are
			// visible.
			if (ai.GetSuspicion(GroupID.Corporate) < 0.01f)
				continue;

			// This list uses a fixed eye height of 1.8 on both ends rather than
			// m_EyeOffsetHeightFromFloor.
			if (HasLOSNoFov(_fromPos + Vector3.up * 1.8f, ai.m_UID, _overHeadRayCast))
			{
				VelleZo.DrawLineP(_fromPos + Vector3.up * 1.8f, ai.transform.position + Vector3.up * 1.8f, Color.yellow, DebugLineType.GetTarget, 3f);
				retList.Add(ai);
			}
		}
		return retList;
	}
	//-------------------------------------------------------------------
	void Debug3DText( Vector3 _pos, string _str)
	{
		// The SceneText holder is created on first use and owned by this transform. It is then
		// reused, and GetCover and GetCoverForEnemyAt clear it at the start of each search.
		if (m_SceneText == null)
		{
			GameObject go = new GameObject("_sceneText for " + name);
			m_SceneText = go.AddComponent<SceneText>();
			m_SceneText.m_Owner = transform;
		}
		m_SceneText.Add( _pos, _str);
	}
	//-------------------------------------------------------------------
	float ScoreCover(CoverNode cover, float _navDist, List<LastSeenInfo> lastSeenEnemyList, List<AIEntity> lastSeenAIEntity, float enemiesRange)
	{
		float score = 0;
		float bonus = 0;
		string debugStr = "";
		bool debug = false;
		
		// A node used within the last 30 seconds scores -100 and cannot win, since winners must
		// beat a maxScore of at least 0. The node this entity currently holds, m_CoverNode, is
		// exempt.
		if (m_CoverNode != cover && InRecentCover(cover, 30f))
		{
			if (debug)
			{
				debugStr += " cover used in last 30 seconds";
				
				Debug3DText(cover.transform.position, debugStr);
			}
			return -100;
	}

		float dist = _navDist;
		// Shorter nav trips score higher. A candidate 3 away gets 679, and the current cover,
		// scored with a fixed 10, gets 630.
		bonus = (100 - dist) * 7.0f;
		score += bonus;

		if (debug)
		{
			debugStr += "\nbonus points for being close to existing cover" + bonus + " / " + score + " enemy list count " + lastSeenEnemyList.Count;
		}

		for (int i = 0; i < lastSeenEnemyList.Count; ++i)
		{
			LastSeenInfo l = lastSeenEnemyList[i];
			string name = string.Empty;
			Vector3 pos = l.m_LastSeenPos;
			// lastSeenAIEntity is indexed in step with lastSeenEnemyList, so both lists must have
			// the same length and order. _validEnemyPos is true here, so the step-out shooting
			// bonus can apply.
			score += ScoreCoverForEnemyAt(cover, ref debugStr, debug, true, name, ref pos, lastSeenAIEntity[i]);
		}
		// This only sizes the debug circle. A score of 2500, for example, gives a radius of 5.
		float weightingDistToCover = (5000 + score) / 1500f;
		VelleZo.DrawCircleP(cover.transform.position, weightingDistToCover, Color.red, DebugLineType.Cover,3.0f, true);

		if (debug)
		{
			Debug3DText(cover.transform.position, debugStr);
		}
		return score;
	}
	//-------------------------------------------------------------------
	float ScoreCoverForPosition(CoverNode cover, float _navDist, Vector3 _pos, float enemiesRange)
	{
		float score = 0;
		float bonus = 0;
		string debugStr = "";
		bool debug = false;

		// Unlike ScoreCover, this version has no exemption for m_CoverNode, so any recently used
		// node is rejected.
		if (InRecentCover(cover, 30f))
		{
			if (debug)
			{
				debugStr += " cover used in last 30 seconds";
				Debug3DText(cover.transform.position, debugStr);
			}
			return -100;
		}

		float dist = _navDist;
		bonus = (100 - dist) * 7.0f;
		score += bonus;

		if (debug)
		{
			debugStr += "\nbonus points for being close to existing cover" + bonus + " / " + score;
		}

		// Passing false and a null enemy here means the step-out shooting bonus and the facing
		// bonus never apply. Only cover amount, side and closeness are scored.
		score += ScoreCoverForEnemyAt(cover, ref debugStr, debug, false, "pos "+_pos, ref _pos,null);

		if (debug)
		{
			Debug3DText(cover.transform.position, debugStr);
		}
		return score;
	}

	float ScoreCoverForEnemyAt(CoverNode cover, ref string str , bool debug, bool _validEnemyPos , string enemyName, ref Vector3 enemyPos, AIEntity _enemy)
	{
		float score = 0;
		float bonus = 0;

		float distToEnemyFromCover = (enemyPos - cover.transform.position).magnitude;

		// Cover closer than 4 to the enemy gets a flat -3000, and none of the other terms are
		// added.
		if (distToEnemyFromCover < 4.0f )
		{
			if (debug)
			{
				str += "\n distToEnemyFromCover <6.0f " + enemyName;
				Debug3DText(cover.transform.position, str);
			}
			score -= 3000;
			VelleZo.DrawLineP(cover.transform.position + Vector3.up, enemyPos, Color.magenta, DebugLineType.Cover, 10f);
		}
		else
		{
			if (debug)
			{
				str += "\n distToEnemyFromCover  " + distToEnemyFromCover + " " + enemyName;
			}
			
			//dot of vec from cover to enemy, with normal of cover
			float ammountofCover = 0f;
			if (cover.ProvidesCoverFromEnemyAt(enemyPos, out ammountofCover))
			{
				// For example, an ammountofCover of 0.6 gives 900 + 300 = 1200. A further 500 is
				// added when a best weapon exists and the cover can hit the enemy from its
				// step-out at that weapon's range.
				bonus = 900 + 500 * ammountofCover;
				score += bonus;

				if (debug)
				{
					str += "\nprovides cover from enemy " + bonus + " / " + score + " ammountofCover " + ammountofCover;
				}
				
				if( GetBestWeapon() != null)
				{
					if (_validEnemyPos && cover.CanShootEnemyFromStepOut(enemyPos, GetBestWeapon().Get_range()) )
					{
						score += 500;
						if (debug)
						{
							str += "\nCanShootEnemyFromStepOut 500 / " + score;
						}
					}
				}
			}
			else
			{
				if (debug)
				{
					VelleZo.DrawLineP(cover.transform.position + Vector3.up, enemyPos, Color.cyan, DebugLineType.Cover, 10f);
					str += "\n No COver From enemy return -1 " + ammountofCover + " / ";
					Debug3DText(cover.transform.position, str);
				}
				// Cover that does not shield from this enemy loses 1000, but it can still gain the
				// side and closeness terms below.
				score -= 1000;
			}

			// Despite its name, this is the direction from this entity to the enemy, and len is
			// that distance.
			Vector3 enemyToTarg = enemyPos - transform.position;
			float len = enemyToTarg.magnitude;
			enemyToTarg.Normalize();

			Vector3 toCoverNormal = cover.transform.position - transform.position;
			toCoverNormal.Normalize();

			Vector3 enemyToCover = (cover.transform.position - enemyPos);
			enemyToCover.Normalize();

			// A positive value means the cover lies beyond the enemy as seen from here. For
			// example, with self at 0, the enemy at 10 and cover at 15 the dot is 1, and such
			// cover gets no facing or closeness points.
			float trueDot = Vector3.Dot(enemyToTarg, enemyToCover );

			if (trueDot > 0)
			{
				if (debug)
				{
					VelleZo.DrawLineP(cover.transform.position + Vector3.up, enemyPos, Color.yellow, DebugLineType.Cover,10f);
					str += "\nwrong side of enemy " + trueDot + " / " + score + " enemy " + enemyName + " toEnemy " + enemyToTarg + " enemyToCover " + enemyToCover;
				}
			}
			else
			{
				if (_enemy != null)
				{
					Vector3 npcForward = _enemy.transform.forward;

					// Each dot is 1 when the position is straight behind the enemy's facing, and
					// -1 when straight in front of it.
					float _behindnessCurrent = Vector3.Dot(enemyToTarg, npcForward);        // npc's forward and enemy to target (current )
					float _behindnessnewCover = Vector3.Dot(-enemyToCover, npcForward);      //_enemy forwards and cover to enemy (want as high as possible)

					float _diff = _behindnessnewCover - _behindnessCurrent;
					// The difference runs from -2 to 2, so this adds between -2000 and 2000. It
					// rewards cover that sits further behind the enemy's facing than this entity
					// stands now.
					bonus  =  1000 * _diff;
					score += bonus;

					if (debug)
					{
						str += "\n behindnessCurrent " + _behindnessCurrent + " behindnessnewCover " + _behindnessnewCover + " diff " + _diff + " points " + bonus + " / " + score + " enemy " + enemyName;
					}
				}
				float fv = 300;

				// Each unit gained toward the enemy is worth 300. For example, standing 10 away
				// and moving to cover 6 away adds 1200, while cover further than the current
				// distance subtracts.
				bonus = ((len - distToEnemyFromCover)* fv);
				score += bonus;

				if (debug)
				{
					str += "\n how much closer we got to enemy "+bonus +" / " + score + " enemy " + enemyName;
				}
			}
		}

		return score;
	}
	//-------------------------------------------------------------------
	public bool FilterEnemiesForCoverCheck(UID _uid)
	{
		AIEntity ai = _uid.GetComponent<AIEntity>();
		if (ai == null)
			return false;
		if (ai.m_Dead || ai.m_Concious == false )
			return false;
		// The result is true only for a live, conscious AIEntity whose Corporate suspicion is at
		// least ApproxViewRadius.
		if (ai.GetSuspicion(GroupID.Corporate) < ApproxViewRadius)
			return false;
		return true;
	}
	//-------------------------------------------------------------------
	public void GetCover(float _closerThanThisDistance, out CoverNode _bestCover, float _currentCoverPenalty = 0f, bool _mustBeSecure = false)
	{
		// This overload searches with no current cover, so every candidate must score above 0 to
		// be chosen.
		GetCover(_closerThanThisDistance, out _bestCover, null, _currentCoverPenalty,  _mustBeSecure);
	}
	//------------------------------------------------------------
	List< AIEntity> GetEnemiesFromLastSeenList(List<LastSeenInfo> lastSeenList)
	{
		List<AIEntity> entList = new List<AIEntity>();
		for( int i = 0 ; i < lastSeenList.Count ; ++i )
		{
			UID u = AIWorld.Get().GetUID(lastSeenList[i].m_LastSeenID);
			if (u == null)
			{
				// A null placeholder keeps each entry at the same index as its LastSeenInfo, which
				// ScoreCover relies on for lastSeenAIEntity[i].
				entList.Add(null);
				continue;
			}
			AIEntity ai = u.GetComponent<AIEntity>();
			entList.Add(ai);
		}
		return entList;
	}
	public void GetCover(float _closerThanThisDistance, out CoverNode _bestCover, CoverNode _currentCover, float _currentCoverPenalty , bool _mustBeSecure)
	{
		if (m_CoverNode != null && m_IsControllable)
			Debug.LogError(name + " controllable looking for cover when they have cover ");
		
		if (m_SceneText != null)
			m_SceneText.Clear();

		float enemiesRange = 30f;

		// Bumping the shared search ID makes every node tag left from earlier searches stale.
		// Tagging a node below then stops it being scored twice in this search.
		ms_SearchID++;
		
		// Both search arguments grow with m_Stats.m_Dedication. At a dedication of 2, for example,
		// the first is 80.
		List<LastSeenInfo> lastSeenEnemyList = FactionManager.GetFaction(m_Group).GetLastSeenNearestEnemyPositionList(transform.position, 60.0f + m_Stats.m_Dedication * 10, ApproxViewRadius + m_Stats.m_Dedication * 20  );
		if( lastSeenEnemyList == null || lastSeenEnemyList.Count == 0 )
		{
			// With no last-seen enemies there is nothing to hide from, so the current cover, which
			// may be null, is kept.
			_bestCover = _currentCover;
			return;
		}

		List<AIEntity> lastSeenAIEntity = GetEnemiesFromLastSeenList(lastSeenEnemyList);

		_bestCover = _currentCover;

		float maxCoverDist = 10f;  //MAX_DIST_TO_MOVE for npc

		//moving dude near  cover
		if( (m_AIAbilities & AIAbilities.OnlyNearCover) != 0 )
		{
			// An OnlyNearCover entity may move at most 3 to cover, and only when the debug option
			// m_AgentsMoveToCover is set. Otherwise it gets no cover at all.
			if(DebugOptions.Get().m_AgentsMoveToCover )
				maxCoverDist = 3f;
			else
			{
				_bestCover = null;
				return;
			}
		}

		List< CoverNodeConnection > _candidates = GetCoverCandidates(_currentCover, _currentCoverPenalty, maxCoverDist);

		float maxScore = 0; //must be greater than 0
		if (_currentCover != null)
		{
			VelleZo.DrawLineP(transform.position, _currentCover.transform.position + Vector3.up, Color.blue, DebugLineType.Cover, 10f);
			// The current cover is scored as if 10 away, and the penalty is taken off. A candidate
			// must beat that score, or 0 when there is no current cover.
			maxScore = ScoreCover(_currentCover, 10,lastSeenEnemyList, lastSeenAIEntity, enemiesRange) - _currentCoverPenalty;
		}

		foreach( CoverNodeConnection c in _candidates  )
		{
			if (c.m_Other == null)
				continue;
			CoverNode _potential = c.m_Other;

			if ( _mustBeSecure )
			{
				if ( !TileMap.Get().IsTileSecure(_potential.transform.position) )
					continue;
			}

			if( _potential.IsPlayerOnly() )
				continue;

			if (_potential == _currentCover || _potential.m_SearchID == ms_SearchID)
				continue;

			if (_potential.m_Valid == false)
				continue;

			if (_currentCover != null)
			{
				float distFromCurrentCover = (_potential.transform.position - _currentCover.transform.position).magnitude;
				// Nodes within 1.1 of the current cover are skipped, since they would be nearly
				// the same spot.
				if( distFromCurrentCover < 1.1f )
					continue;
			}

			//see if this cover is in use 
			if (_potential.m_InUse != null)
			{
				//see if its blocking a node we want to move too ?
				List<CoverNode> nd = CoverManager.Get().GetGroup(_potential.m_GroupIndex);

				// An occupied node is replaced by the first free, valid node of its CoverManager
				// group that is not yet searched and is not the current cover. If there is none,
				// the candidate is dropped.
				_potential = null;
				foreach (CoverNode c2 in nd)
				{
					if (c2 == _currentCover)
						continue;
					if (c2.m_SearchID == ms_SearchID)
						continue;
					if (c2.m_InUse != null)
						continue;
					if (c2.m_Valid == false)
						continue;

					_potential = c2;
					break;
				}
				if (_potential == null)
					continue;
			}

			// The tag is set on the node actually scored, which may be the group substitute, so
			// later candidates in the same search skip it.
			_potential.m_SearchID = ms_SearchID;

			float newScore = ScoreCover(_potential, c.m_NavDist, lastSeenEnemyList, lastSeenAIEntity, enemiesRange);

			// Ties keep the earlier choice, because only a strictly higher score replaces
			// _bestCover.
			if (newScore > maxScore)
			{
				VelleZo.DrawLineP(transform.position, _potential.transform.position + Vector3.up, Color.green, DebugLineType.Cover, 10f);
				maxScore = newScore;
				_bestCover = _potential;
			}
			else
			{
				VelleZo.DrawLineP(transform.position, _potential.transform.position + Vector3.up, Color.red, DebugLineType.Cover, 10f);
			}
		}
	}

	public void GetCoverForEnemyAt(Vector3 _enemyAt, float _closerThanThisDistance, out CoverNode _bestCover, CoverNode _currentCover, float _currentCoverPenalty, bool _mustBeSecure)
	{
		if (m_SceneText != null)
			m_SceneText.Clear();

		// This follows GetCover but scores against the single position _enemyAt. There is no early
		// return for an empty enemy list, and candidates may be as far as ApproxViewRadius unless
		// OnlyNearCover caps that.
		float enemiesRange = ApproxViewRadius;

		ms_SearchID++;

		_bestCover = _currentCover;

		float maxCoverDist = ApproxViewRadius;  //MAX_DIST_TO_MOVE for npc

		//moving dude near  cover
		if ((m_AIAbilities & AIAbilities.OnlyNearCover) != 0)
		{
			if (DebugOptions.Get().m_AgentsMoveToCover)
				maxCoverDist = 3f;
			else
			{
				_bestCover = null;
				return;
			}
		}

		List<CoverNodeConnection> _candidates = GetCoverCandidates(_currentCover, _currentCoverPenalty, maxCoverDist);

		float maxScore = 0; //must be greater than 0
		if (_currentCover != null)
		{
			// The current cover is again scored as 10 away, minus the penalty, and that sets the
			// bar the candidates must beat.
			maxScore = ScoreCoverForPosition(_currentCover, 10, _enemyAt, enemiesRange) - _currentCoverPenalty;
		}

		foreach (CoverNodeConnection c in _candidates)
		{
			if (c.m_Other == null)
				continue;
			CoverNode _potential = c.m_Other;

			if (_potential == _currentCover || _potential.m_SearchID == ms_SearchID)
				continue;

			if (_potential.m_Valid == false)
				continue;

			if (_mustBeSecure)
			{
				if (!TileMap.Get().IsTileSecure(_potential.transform.position))
					continue;
			}

			if (_potential.IsPlayerOnly())
				continue;

			if (_currentCover != null)
			{
				float distFromCurrentCover = (_potential.transform.position - _currentCover.transform.position).magnitude;
				if (distFromCurrentCover < 1.1f)
					continue;
			}

			//see if this cover is in use 
			if (_potential.m_InUse != null)
			{
				//see if its blocking a node we want to move too ?
				List<CoverNode> nd = CoverManager.Get().GetGroup(_potential.m_GroupIndex);

				_potential = null;
				foreach (CoverNode c2 in nd)
				{
					if (c2 == _currentCover)
						continue;
					if (c2.m_SearchID == ms_SearchID)
						continue;
					if (c2.m_InUse != null)
						continue;
					if (c2.m_Valid == false)
						continue;

					_potential = c2;
					break;
				}
				if (_potential == null)
					continue;
			}

			_potential.m_SearchID = ms_SearchID;

			float newScore = ScoreCoverForPosition(_potential, c.m_NavDist, _enemyAt, enemiesRange);

			if (newScore > maxScore)
			{
				VelleZo.DrawLineP(transform.position + Vector3.up * 3, _potential.transform.position + Vector3.up, Color.green, DebugLineType.Cover, 10f);
				maxScore = newScore;
				_bestCover = _potential;
			}
			else
			{
				VelleZo.DrawLineP(transform.position + Vector3.up * 3, _potential.transform.position + Vector3.up, Color.red, DebugLineType.Cover, 10f);
			}
		}
	}

	//-------------------------------------------------------------------
}
