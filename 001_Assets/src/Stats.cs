using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class Stats
{
	/// <summary>
	/// updates these stats every 5 sec
	/// </summary>
	public const float m_UpdateEvery = 5;
	public float m_Bravery;
	public float m_Grit;
	public float m_Strategic;
	public float m_Intelligence;
	public float m_Dedication;
	public float m_Expendable;
	public float m_Respectability;

	public float[] m_ChangingStats;
	public float[] m_ChangingStatsRateOfChange;

	public float m_Cash;

	AIEntity m_AIEntity;

	public bool m_NeededMoney=false;// did we go and fetch cash for our evil plans...

	public float m_HijackDrainage = 1;// usually disabled but in the case of high profile enemies we extend the time considerably...

	public float[] m_Allegiances = new float[4];

	public Stats()
	{
	}

	public Stats(StatsBase sb,AIEntity _parent)
	{
		m_AIEntity = _parent;

		m_ChangingStats= new float[7];
		m_ChangingStatsRateOfChange = new float[7];

		m_ChangingStats[(int)StatType.CAFFEINE] = UnityEngine.Random.value;
		m_ChangingStats[(int)StatType.INSPIRATION] = 0.5f;
		m_ChangingStats[(int)StatType.HUNGRY] = UnityEngine.Random.value;
		m_ChangingStats[(int)StatType.WORK] = UnityEngine.Random.value;
		m_ChangingStats[(int)StatType.THIRSTY] = UnityEngine.Random.value;
		m_ChangingStats[(int)StatType.NICOTINE] = UnityEngine.Random.value;	
		m_ChangingStats[(int)StatType.TOILET] = 0f;

		m_Cash=UnityEngine.Random.value*100f;

		if(sb==null)
		{
			InitRandom();
		}
		else
		{
		m_Bravery = UnityEngine.Random.Range(sb.m_BraveryMin,sb.m_BraveryMax);
		m_Grit = UnityEngine.Random.Range(sb.m_GritMin,sb.m_GritMax);
		m_Strategic = UnityEngine.Random.Range(sb.m_StrategicMin,sb.m_StrategicMax);
		m_Intelligence = UnityEngine.Random.Range(sb.m_IntelligenceMin,sb.m_IntelligenceMax);
		m_Dedication = UnityEngine.Random.Range(sb.m_DedicationMin,sb.m_DedicationMax);
		m_Expendable = UnityEngine.Random.Range(sb.m_ExpendableMin,sb.m_ExpendableMax);
		m_Respectability = UnityEngine.Random.Range(sb.m_RespectabilityMin,sb.m_RespectabilityMax);
		}

		float bob=300f;
		m_ChangingStatsRateOfChange[(int)StatType.HUNGRY ] = (1f+m_Bravery+m_Grit)/bob;
		m_ChangingStatsRateOfChange[(int)StatType.THIRSTY ] =(1f+m_Dedication)/bob;
		m_ChangingStatsRateOfChange[(int)StatType.NICOTINE] = .20f*(1f+m_Strategic)/bob;
		// Smarter, more dedicated characters lose caffeine slower; with both at 1 the rate is
		// zero.
		m_ChangingStatsRateOfChange[(int)StatType.CAFFEINE ] = .50f*(2f-m_Intelligence-m_Dedication)/bob;
		// If grit exceeds one plus intelligence this rate is negative and the toilet stat rises
		// over time.
		m_ChangingStatsRateOfChange[(int)StatType.TOILET ] = (1f+m_Intelligence-m_Grit)/bob;
		m_ChangingStatsRateOfChange[(int)StatType.WORK] = .3f/(bob*2f);
	}
	
	public Stats ShallowCopy()
	{
		// Arrays are shared between the copy and the original, so changing stats in one changes
		// the other.
		return (Stats) this.MemberwiseClone ();
	}

	public void InitRandom()
	{
		m_Bravery = UnityEngine.Random.value;
		m_Grit = UnityEngine.Random.value;
		m_Strategic = UnityEngine.Random.value;
		m_Intelligence = UnityEngine.Random.value;
		m_Dedication = UnityEngine.Random.value;
		m_Expendable = UnityEngine.Random.value;
		m_Respectability = UnityEngine.Random.value;
	}

	float GaussianNoise(float variance)
	{
		float val;
		val = UnityEngine.Random.value;
		// Box-Muller transform: returns a normal sample with mean 0 and the given variance.
		val = -2 * UnityEngine.Mathf.Log(val);
		float val2 = UnityEngine.Random.value * Mathf.PI * 2f;
		// X = sqrt(h) * cos(x2)
		return UnityEngine.Mathf.Sqrt(variance * val) * UnityEngine.Mathf.Cos(val2);
	}

	public bool CheckValid(UID u)
	{
		BasicInteractable bi = u.GetComponent<BasicInteractable>();
		if(bi==null)
		{
			return false;
		}

		if(u.GetComponent<BasicQueue>()!=null&&u.GetComponent<BasicQueue>().enabled)
		{
			return true;// we dont count queues as being busy...
		}

		if(bi.m_MultipleSimultaneousUsers==false&&bi.m_Using>0)
		{
			return false;// being used already
		}

		// More than 10 current users rejects a multi-user facility; queues return earlier and skip
		// this cap.
		if(bi.m_Using>10) // max 10 peeps can be around an InteractionPoint HARDCODED
		{
			return false;
		}

		return true;
	}

	public IEnumerator UpdateStats()
	{
		// The random start delay of up to 10 seconds spreads updates so characters do not all
		// decide on the same frame.
		yield return new WaitForSeconds(UnityEngine.Random.value*10);// wait some time based on a random so all the peeps are out of sync with on average 5 second updates...

		// The loop runs on the server, or when no client is connected at all; a pure client never
		// updates needs here.
		while(NetworkServer.active || !NetworkClient.active)
		{

			if(m_AIEntity.m_UID.m_IsHijacked || VIP.IsVIP(m_AIEntity))
			{
				yield return new WaitForSeconds(m_UpdateEvery);
				continue; // hes being hijacked or is VIP!!!!
			}

			// change stats
			uint findAStatChanger = 0;
			string logOut = " Stat Updater: ";
			float needyness = 0;
			for(int i=0;i<m_ChangingStats.Length;i++)
			{
				float before = m_ChangingStats[i];
				float change = m_ChangingStatsRateOfChange[i]*m_UpdateEvery;
				m_ChangingStats[i]-= change;

				// The threshold is random below 0.5 each tick, so a need around 0.3 triggers a
				// search on some ticks and not others.
				if(m_ChangingStats[i]<UnityEngine.Random.value*.5f)
				{
					// Each stat index sets one bit in the mask, for example TOILET at index 6 sets
					// bit 64; the mask is what StatsChanger.Evaluate receives.
					findAStatChanger |= (uint)(1 << (int)((uint)i & 31));
					if(m_ChangingStats[i]<0)
					{
						m_ChangingStats[i]=0f;
					}
					// Needyness sums how far each triggered stat sits below 0.5, so two empty
					// needs give 1.0 and a search radius of 10 metres.
					needyness += .5f - m_ChangingStats[i];
				}
				if(DebugOptions.ms_DebugEnabled)
				{
					logOut += " type: "+i.ToString()+" bef "+before+" change "+change+" now "+m_ChangingStats[i] + " from ent: " + m_AIEntity.m_Stats.m_ChangingStats[i] + "\n";
				}
			}
			if(DebugOptions.ms_DebugEnabled)
			{
				m_AIEntity.Log(logOut); 
			}

			if(findAStatChanger != 0)
			{
				FindInteractionPoint(m_AIEntity, m_AIEntity.transform.position, findAStatChanger, needyness, .5f, false, null);
			}
			
			yield return new WaitForSeconds(m_UpdateEvery);
		}
	}

	public bool FindInteractionPoint( AIEntity _aie,Vector3 _searchPos,uint findAStatChanger,float needyness,float _minScoreRequired,bool _teleportToIt,List<Vector3> _bubbleMids )
	{
		if(m_NeededMoney==true)
		{
			// Adding 3 widens the search radius by 30 metres when the last attempt could not pay
			// for anything.
			needyness += 3;// were hard up and we need some cashola and this effectively makes us search a bit wider...
		}

		// Only characters never hijacked and with no task above importance 0.1 look for a
		// facility.
		if(_aie.m_UID.m_WasHijacked==false&&_aie.m_CurrentTaskImportance<=0.1f)
		{
			List<UID> uids=AIWorld.Get().FindGroup(GroupID.StatsChanger,_searchPos,10f*needyness,CheckValid);
			// these must be within 10M and must not be being used already...

			if(_teleportToIt)
			{
				VelleZo.DrawCircleP(_searchPos,10f*needyness,Color.magenta,DebugLineType.TeleportBubble,3);
			}

			UID found=null;
			float foundScore=-99999f;

			UID weCantAffordAtm=null;// the one we cant afford but iss the best we can get atm...
			float weCantAffordAtmScore=0;

			float bubbleInner=AIWorld.Get().m_BubbleInner;
			float bubbleOuter=AIWorld.Get().m_BubbleOuter;

			foreach(UID u in uids)
			{
				BasicQueue bq=u.GetComponent<BasicQueue>();

				// A full queue is skipped; with a max length of 3, a queue already holding 3 is
				// ignored.
				if(bq!=null&&bq.m_Queue!=null&&bq.m_Queue.Count>bq.m_MaxQueueLength-1)
				{
					if(DebugOptions.ms_DebugEnabled)
					{
						_aie.Log(" Ignore StatsChanger "+u.name+" queue is full "+bq.m_Queue.Count+" >= "+bq.m_MaxQueueLength);
					}
					continue;
				}

				if(_bubbleMids!=null)
				{// check its not too far from the path...
					bool allPointsAreNotWithinBubbleInnerAndOuter=true;
					foreach(Vector3 p in _bubbleMids)
					{// if we find at least one in the group then set to false...
						float dist=(p-u.transform.position).magnitude;
						// A facility passes if it lies between the inner and outer radius of
						// at least one bubble midpoint and inside the inner radius of none.
						if(dist<bubbleInner)
						{
							allPointsAreNotWithinBubbleInnerAndOuter=true;
							break;
						}
						if(dist<=bubbleOuter)
						{
							allPointsAreNotWithinBubbleInnerAndOuter=false;// just one point in valid range is enough...
						}
					}

					if(allPointsAreNotWithinBubbleInnerAndOuter)
					{
						continue;// move onto the next unviewed one as this one doesnt meet the requirements...
					}
				}


				float costForStatChanger;
				float scoreForStatChanger=u.GetComponent<StatsChanger>().Evaluate(this,findAStatChanger,out costForStatChanger);

				BasicInteractable bi=u.GetComponent<BasicInteractable>();

				if(DebugOptions.ms_DebugEnabled)
				{
					_aie.Log(" consider StatsChanger "+u.name+" score "+scoreForStatChanger+" cost "+costForStatChanger+" using "+bi.m_Using);
				}

				// Zero or negative cost means affordable or paying; positive cost is tracked
				// separately as a fallback.
				if(costForStatChanger <= 0f && scoreForStatChanger >= _minScoreRequired)
				{
					if(costForStatChanger<0)
					{// a money maker
						// A paying facility's score is divided by its payout, so a score of 2 at
						// cost -4 becomes 0.5.
						scoreForStatChanger /= -costForStatChanger;
					}

					if(bi.m_InteractingSuspicion!=0)
					{
						// With intelligence 1 the divisor is zero and the score becomes infinite
						// or NaN, so intelligence near 1 has a large effect here.
						scoreForStatChanger /= bi.m_InteractingSuspicion*(1-m_Intelligence); // suspicious machines are less likely to be chosen dependent on AIs intelligence...
					}

					if(_teleportToIt)
					{
						VelleZo.DrawCircleP(u.transform.position, 1, Color.blue,DebugLineType.TeleportBubble, 2);
					}

					// Score is divided by users plus one, so three users cut it to a quarter.
					scoreForStatChanger /= (bi.m_Using+1);// divide by the number using it as well, more desirable if less utilised...

					if(scoreForStatChanger>foundScore)
					{
						foundScore=scoreForStatChanger;
						found=u;
					}
				}
				else
				if(costForStatChanger>0)
				{// if we cant afford it atm then suggest go do some busywork 
					if(_teleportToIt)
					{
						VelleZo.DrawCircleP(u.transform.position, 1, Color.red,DebugLineType.TeleportBubble, 2);
					}
					// The fallback keeps the highest positive cost seen, starting from zero.
					if(costForStatChanger>weCantAffordAtmScore)
					{
						weCantAffordAtmScore=costForStatChanger;
						weCantAffordAtm=u;
					}
				}
			}

			// The fallback is used only when nothing else was chosen and the character is short of
			// cash or below 10.
			if(found==null && weCantAffordAtm!=null && (m_NeededMoney || m_Cash < 10))
			{
				found=weCantAffordAtm;
				m_NeededMoney=false;
			}

			if(found)
			{
				float costOfObject = found.GetComponent<StatsChanger>().m_Cost;
				// Here a negative m_Cost is read as a price; if it exceeds current cash the choice
				// switches to the fallback.
				if(costOfObject<0 && -costOfObject>m_Cash)
				{
					UID badUID = found;
					// we cant afford what we want to do
					found = weCantAffordAtm;
					if(found==null)
					{
						// Setting this flag makes the next search add 3 to needyness and accept
						// the fallback.
						m_NeededMoney=true;

					//let the search run again it may be that we get caught in near infinit loop if we only can workwith places we want and the only ones we arent allowed for some silly reason...

						if(DebugOptions.ms_DebugEnabled)
						{
							_aie.Log(" we cant afford what we want to do and NO atm"+badUID+" so get some cash cost:"+costOfObject);
						}
						return false;
					}
					else
					{
						m_NeededMoney=false;
						if(DebugOptions.ms_DebugEnabled)
						{
							_aie.Log(" we cant afford what we want to do "+badUID+"  so get some cash cost:"+costOfObject+" atm"+found);
						}
					}
				}

				BasicInteractable bia=found.GetComponent<BasicInteractable>();
				if(DebugOptions.ms_DebugEnabled)
				{
					_aie.Log(" use StatsChanger "+found.name+" score "+foundScore+" using "+bia.m_Using);
				}

				if(bia!=null)
				{
					if(found.GetComponent<BasicQueue>()!=null)
					{
						_aie.PushStateBasicQueue(found.GetComponent<BasicQueue>(),false,_teleportToIt,MoveType.WALK);
					}
					else
					{
						_aie.PushStateBasicInteract(bia,false,_teleportToIt,MoveType.WALK);
					}

					if(_teleportToIt)
					{
						VelleZo.DrawCircleP(bia.transform.position,3f,Color.cyan,DebugLineType.TeleportBubble,4f);
					}
					return true;
				}

				_aie.LogError(" No Basic Interact");
			}
		}

		return false;
	}
}
