/*
 * Receives AI state and action instructions from the server as Unity networking client RPCs and
 * turns each into a command object for this entity. Every method except RpcSetDeadAtJoin copies
 * its arguments into a matching CommandsNetworked or animation command and passes it to
 * AddCommand, so the actual behaviour runs wherever those commands are consumed, not inside the
 * RPC itself. State RPCs carry an id next to their data, while animation, shooting and movement
 * RPCs carry only values. RpcSetDeadAtJoin changes state at once, and RpcIDStateRevived calls
 * RpcToggleRagdoll directly after queueing its command.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static Abilities;
using Vector3 = UnityEngine.Vector3;
using Complete;
using static Complete.NavMeshSystem;
using Pathfinding;

namespace Complete {
    public partial class AIEntity : NetworkBehaviour, IMessageHandler, IRespawnable, IPickupHandler, Abilities.IAbilitiesToAllowQuery, IStunable,
        UID.IInputActionQuery, Talkable.IGetBribeAmount, ILoadSave, ValueListener, UIEntityInfo.IInfoProvider, IDespawnInstadOfTeleport,
        IEffectCanHazSome, ITrackerQuery, ITrackerIconQuery, IVisibility, IEntityUi, ISendRemoveMessages
    {

        /// <summary>
        /// Copies the flee position, duration and speed multiplier into the command unchanged;
        /// nothing is clamped here, so a zero or negative duration reaches the command exactly as
        /// the server sent it.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateFleePos(int id, Vector3 pos, float duration, float speedScale)
        {
            AddCommand(new CommandsNetworked.RpcIDStateFleePos() { id = id, pos = pos, duration= duration, speedScale=speedScale});
        }

        /// <summary>
        /// Looks at a fixed world position; endOnAlert is passed through so the command itself
        /// decides whether an alert cuts the look short.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateLookAtPos(int id, Vector3 pos, float time, bool endOnAlert)
        {
            AddCommand(new CommandsNetworked.RpcIDStateLookAtPos() { id = id, pos = pos, time = time, endOnAlert = endOnAlert });
        }

        /// <summary>
        /// Same shape as RpcIDStateLookAtPos, but the target is a uint instance id instead of a
        /// position, leaving the lookup of that id to the command on this client.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateLookAt(int id, uint instanceId, float time, bool endOnAlert)
        {
            AddCommand(new CommandsNetworked.RpcIDStateLookAt() { id = id, instanceId = instanceId, time = time, endOnAlert = endOnAlert });
        }

        /// <summary>
        /// Carries the hack target's instance id, the hack length as an int and a separate float
        /// named dropped, all copied without conversion.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateHackTarget(int id, uint target, int hackLength, float dropped)
        {
            AddCommand(new CommandsNetworked.RpcIDStateHackTarget() { id = id, target = target, hackLength = hackLength, dropped = dropped });
        }

        /// <summary>
        /// returnPos is always sent, even when applyReturnPos is false; whether it is applied is
        /// left to the command reading that flag.
        /// </summary>
        [ClientRpc]
        public void RpcIDFollowState(int id, uint instanceId, Vector3 returnPos, bool clearFallState, bool applyReturnPos)
        {
            AddCommand(new CommandsNetworked.RpcIDFollowState() { id = id, instanceId = instanceId, returnPos=returnPos, clearFallState=clearFallState, applyReturnPos=applyReturnPos});
        }

        /// <summary>
        /// Only the weapon type to reload is sent; the clip reload itself is requested separately
        /// through RpcReloadClip.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateReload(int id, WeaponType type)
        {
            AddCommand(new CommandsNetworked.RpcIDStateReload() { id = id, type = type });
        }

        /// <summary>
        /// The knock-back direction and amount are copied as given; the direction is not normalised
        /// here, so its length reaches the command unchanged.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateKnockBack(int id, Vector3 dir, float knockBackAmount)
        {
            AddCommand(new CommandsNetworked.RpcIDStateKnockBack()
            {
                id = id,
                dir = dir,
                knockBackAmount = knockBackAmount
            });
        }

        /// <summary>
        /// Leaving cover takes a look-at position and a heal tick count; depopCover is a flag read
        /// by the command, not acted on here.
        /// </summary>
        [ClientRpc]
        public void RpcIDStatePopOutOfCover(int id, bool depopCover, Vector3 lookAtPos, int healticks)
        {
            AddCommand(new CommandsNetworked.RpcIDStatePopOutOfCover()
            {
                id = id, depopCover= depopCover, lookAtPos=lookAtPos, healticks=healticks
            });
        }

        /// <summary>
        /// Return-to-cover carries only the heal tick count besides the id.
        /// </summary>
        [ClientRpc]
        public void RpcIDStatePopBackToCover(int id, int healticks)
        {
            AddCommand(new CommandsNetworked.RpcIDStatePopBackToCover()
            {
                id = id,
                healticks = healticks
            });
        }

        /// <summary>
        /// A search lasting duration seconds; as with other timed states, no lower bound is applied
        /// at this point.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateSearch(int id, float duration)
        {
            AddCommand(new CommandsNetworked.RpcIDStateSearch() { id = id, duration= duration});
        }

        /// <summary>
        /// Carries only the id; any mech behaviour data must already be on the client.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateGiantMechAI(int id)
        {
            AddCommand(new CommandsNetworked.RpcIDStateGiantMechAI()
            {
                id = id
            });
        }

        /// <summary>
        /// setLoses and the replacement weapon type travel together so target acquisition and
        /// weapon choice arrive in one command.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateAquireTarget(int id, bool setLoses,WeaponType newWeapon)
        {
            AddCommand(new CommandsNetworked.RpcIDStateAquireTarget() { id = id, setLoses=setLoses, newWeapon = newWeapon});
        }

        [ClientRpc]
        public void RpcIDStateAttackMove(int id)
        {
            AddCommand(new CommandsNetworked.RpcIDStateAttackMove()
            {
                id = id
            });
        }

        /// <summary>
        /// secondStep is passed through so one RPC type serves both steps of a revive.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateReviveTarget(int id, uint target, bool secondStep)
        {
            AddCommand(new CommandsNetworked.RpcIDStateReviveTarget() { id = id, target = target, secondStep=secondStep});
        }

        /// <summary>
        /// The pickup is named by its uint instance id.
        /// </summary>
        [ClientRpc]
        public void RpcIDStatePickupItem(int id, uint itemPickupid)
        {
            AddCommand(new CommandsNetworked.RpcIDStatePickupItem() { id = id, itemPickupid = itemPickupid});
        }

        /// <summary>
        /// Unlike the other RPCs here, this one does not go through AddCommand, so it takes effect
        /// as soon as the call arrives instead of waiting behind queued commands.
        /// </summary>
        [ClientRpc]
        public void RpcSetDeadAtJoin()
        {
            // The flag is set first so it is already true by the time DoDead runs on the next
            // line.
            DeadAtJoin = true;
            DoDead();
            // Forces an exit straight to the Dead state rather than a normal transition, so any
            // current state is dropped.
            stateMachine.TryForceExitToState(Complete.NavMeshSystem.StateMachine<AIState>.STATE.Dead);
        }

        /// <summary>
        /// The target id lands in the command's instcanceID field; the return data, start position
        /// and a single float rotation describe how to put the target back.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateBasicInteraction(int id, uint target, bool pickup, MoveType type, StateBasicInteraction.NetworkData returnData, Vector3 returnTargetStartPosition, float returnTargetStartRotation)
        {
            AddCommand(new CommandsNetworked.RpcIDStateBasicInteraction()
            {
                id = id,
                instcanceID = target,
                pickup = pickup,
                type = type,
                returnData=returnData,
                returnTargetStartPosition=returnTargetStartPosition,
                returnTargetStartRotation=returnTargetStartRotation
            });
        }

        /// <summary>
        /// The uint target is stored as instanceId; state is of type StateReturnToBase.oq and is
        /// copied as is.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateReturnToBase(int id, uint target, MoveType type, StateReturnToBase.oq state)
        {
            AddCommand(new CommandsNetworked.RpcIDStateReturnToBase()
            {
                id = id,
                instanceId = target,
                type = type,
                state = state
            });
        }

        /// <summary>
        /// atOtherEndOfWire and useMoveObj are forwarded as flags; the wire is identified by its
        /// uint instance id.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateZipWire(int id, uint instcanceId, bool atOtherEndOfWire, bool useMoveObj)
        {
            AddCommand(new CommandsNetworked.RpcIDStateZipWire()
            {
                id = id,
                instcanceId = instcanceId,
                atOtherEndOfWire = atOtherEndOfWire,
                useMoveObj = useMoveObj
            });
        }

        /// <summary>
        /// The instance id parameter becomes the command's jobID field, so the job is looked up by
        /// that id.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateDoJob(int id, uint instcanceId)
        {
            AddCommand(new CommandsNetworked.RpcIDStateDoJob()
            {
                id = id,
                jobID = instcanceId
            });
        }

        /// <summary>
        /// Field names differ from the parameters: instanceId becomes defendTarget and
        /// increasedDefence becomes increasedFence. defendRange is an int while the guard notice
        /// range is a float.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateGuard(int id, uint instanceId, int defendRange, float ai_guardnoticerange, bool increasedDefence)
        {
            AddCommand(new CommandsNetworked.RpcIDStateGuard()
            {
                id = id,
                defendTarget = instanceId,
                defendRange = defendRange,
                ai_guardnoticerange = ai_guardnoticerange,
                increasedFence = increasedDefence
            });
        }

        /// <summary>
        /// Queues the revive command and then turns the ragdoll off straight away, so the ragdoll
        /// change does not wait for the queued command.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateRevived(int id)
        {
            AddCommand(new CommandsNetworked.RpcIDStateRevived() { id = id });
            RpcToggleRagdoll(false);
        }

        /// <summary>
        /// The cover is sent as an AIAbilities value along with a heal tick count and whether it is
        /// a wall.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateInCover(int id, AIAbilities cover, int healticks, bool isWall)
        {
            AddCommand(new CommandsNetworked.RpcIDStateInCover()
            {
                id = id,
                cover = cover,
                healticks = healticks,
                isWall = isWall
            });
        }

        /// <summary>
        /// Scrambled needs nothing beyond the id.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateScrambled(int id)
        {
            AddCommand(new CommandsNetworked.RpcIDStateScrambled()
            {
                id = id,
            });
        }

        /// <summary>
        /// returnTarget is a uint instance id; canEmote lets the command allow or skip emotes
        /// during the talk.
        /// </summary>
        [ClientRpc]
        public void RpcIDStateTalk(int id, uint returnTarget, bool canEmote)
        {
            AddCommand(new CommandsNetworked.RpcIDStateTalk()
            {
                id = id,
                returnTarget = returnTarget,
                canEmote = canEmote,
            });
        }

        /// <summary>
        /// Stops firing the given weapon type and hands over a cooldown so firing does not restart
        /// immediately.
        /// </summary>
        [ClientRpc]
        public void RpcStopShooting(WeaponType type, float stopShootingCooldown)
        {
            AddCommand(new CommandsNetworked.StopShooting()
            {
                type = type,
                stopShootingCooldown= stopShootingCooldown
            });
        }

        /// <summary>
        /// Aims at a fixed position; leadFor and the byte hit type are forwarded untouched for the
        /// weapon command to use.
        /// </summary>
        [ClientRpc]
        public void RpcStartShootingPos(WeaponType type, Vector3 pos,int forcedType, float leadFor, byte hitTypeTemp)
        {
            AddCommand(new CommandsNetworked.StartShootingPos()
            {
                type = type,
                pos = pos,
                forcedType = forcedType,
                leadFor = leadFor,
                hitTypeTemp = hitTypeTemp
            });
        }

        /// <summary>
        /// Same as RpcStartShootingPos but the target is a long instance id rather than a position.
        /// </summary>
        [ClientRpc]
        public void RpcStartShootingTransform(WeaponType type, long instanceId, int forcedType, float leadFor, byte hitTypeTemp)
        {
            AddCommand(new CommandsNetworked.StartShootingTransform()
            {
                type = type,
                instanceId = instanceId,
                forcedType = forcedType,
                leadFor = leadFor,
                hitTypeTemp = hitTypeTemp
            });
        }

        /// <summary>
        /// Sets the weapon's target without starting to fire.
        /// </summary>
        [ClientRpc]
        public void RpcSetWeaponTarget(WeaponType type, long instanceId)
        {
            AddCommand(new CommandsNetworked.SetWeaponTarget()
            {
                type = type,
                instanceId = instanceId
            });
        }

        /// <summary>
        /// Builds the shoot command with instcanceID set and no position; timeBetweenHits is not
        /// sent in this variant, so the command keeps its default for that field.
        /// </summary>
        [ClientRpc]
        public void RpcIDShootTransform(int id, long target, WeaponType type, bool loseTarget, float dropped, float dangerTimer,
            int forcedHitType, bool alternatingHits, Vector3 extraOffset, float chanceToMiss, float consequenceChance, float extraRangeToAdd)
        {
            AddCommand(new CommandsNetworked.RpcIDShootTransform()
            {
                id = id,
                instcanceID = target,
                type = type,
                loseTargetAfterShot = loseTarget,
                dropped = dropped,
                dangerTimer = dangerTimer,
                forcedHitType = forcedHitType,
                alternatingHits = alternatingHits,
                extraOffset = extraOffset,
                chanceToMiss = chanceToMiss,
                consequenceChance = consequenceChance,
                extraRangeToAdd = extraRangeToAdd
            });
        }

        /// <summary>
        /// Reuses the RpcIDShootTransform command type but fills pos instead of instcanceID, so one
        /// command class handles both target kinds. This variant is the only one that also sends
        /// timeBetweenHits.
        /// </summary>
        [ClientRpc]
        public void RpcIDShootPos(int id, Vector3 target, WeaponType type, bool loseTarget, float dropped, float dangerTimer,
            int forcedHitType, bool alternatingHits, float timeBetweenHits, Vector3 extraOffset, float chanceToMiss, float consequenceChance, float extraRangeToAdd)
        {
            AddCommand(new CommandsNetworked.RpcIDShootTransform()
            {
                id = id,
                pos = target,
                type = type,
                loseTargetAfterShot = loseTarget,
                dropped = dropped,
                dangerTimer = dangerTimer,
                forcedHitType = forcedHitType,
                alternatingHits = alternatingHits,
                timeBetweenHits = timeBetweenHits,
                extraOffset = extraOffset,
                chanceToMiss = chanceToMiss,
                consequenceChance = consequenceChance,
                extraRangeToAdd = extraRangeToAdd
            });
        }

        /// <summary>
        /// Sends both state ids as ints; forceSetCurrentState lets the command set currentState
        /// before adding the child.
        /// </summary>
        [ClientRpc]
        public void RpcAddChildState(int currentState, int childState, bool forceSetCurrentState)
        {
            AddCommand(new CommandsNetworked.RpcAddChildState()
            {
                currentState = currentState,
                childState = childState,
                forceSetCurrentState = forceSetCurrentState
            });
        }

        /// <summary>
        /// The mini mech attack target is a world position.
        /// </summary>
        [ClientRpc]
        public void RpcIDUpdateMiniMechAttackStartAttack(int id, Vector3 target)
        {
            AddCommand(new CommandsNetworked.RpcIDUpdateMiniMechAttackStartAttack()
            {
                id = id,
                target=target
            });
        }

        /// <summary>
        /// Point plus a byte hit type, forwarded unchanged.
        /// </summary>
        [ClientRpc]
        public void RpcIDUpdateStateEscortToPointWithAttack(int id, Vector3 target, byte hitType)
        {
            AddCommand(new CommandsNetworked.RpcIDUpdateStateEscortToPointWithAttack()
            {
                id = id,
                target = target,
                hitType = hitType
            });
        }

        /// <summary>
        /// Carries the whole melee result from the server: whether it kills, where the target
        /// moves, the hit type and direction as bytes, an optional neutral object id and a mech
        /// detection position.
        /// </summary>
        [ClientRpc]
        public void RpcStateMeleeAttackDoAttack(int id, bool shouldKill, Vector3 targetMovePOS, byte hitType, uint neutralObjInstanceID, Vector3 mechOutsideDetection, byte hitDirection)
        {
            AddCommand(new CommandsNetworked.RpcStateMeleeAttackDoAttack()
            {
                id = id,
                shouldKill = shouldKill,
                targetMovePOS = targetMovePOS,
                hitType = hitType,
                neutralObjInstanceID = neutralObjInstanceID,
                mechOutsideDetection = mechOutsideDetection,
                hitDirection = hitDirection,
            });
        }

        /// <summary>
        /// The point arrives as a Vector3Compressed5cm. Speed is always MaxSpeed.Walk and
        /// updateOnTransform is always false here, so this RPC cannot request a run or a moving
        /// target.
        /// </summary>
        [ClientRpc]
        public void RpcIDUpdateGotoPoint(int id, Vector3Compressed5cm point,MoveType type, int healticks, Vector3 lookatBeforehand,
            byte hitTypeBefore)
        {
            AddCommand(new CommandsNetworked.RpcIDUpdateGotoPoint() {
                id = id,
                point = point,
                speed= MaxSpeed.Walk,
                updateOnTransform=false,
                type=type,
                healticks=healticks,
                lookatBeforehand= lookatBeforehand,
                hitTypeBefore= hitTypeBefore
            });
        }

        /// <summary>
        /// Unlike RpcIDUpdateGotoPoint, the point is an uncompressed Vector3 and healticks is a
        /// float.
        /// </summary>
        [ClientRpc]
        public void RpcIDUpdateGotoTransform(int id, Vector3 point, Vector3 returnPos, float healticks)
        {
            AddCommand(new CommandsNetworked.RpcIDUpdateGotoTransform()
            {
                id = id,
                point = point,
                returnPos = returnPos,
                healticks= healticks
            });
        }

        /// <summary>
        /// killSelf is forwarded beside the long target id so the command can cover both outcomes.
        /// </summary>
        [ClientRpc]
        public void RpcIDUpdateStateGotoAndKill(int id, bool killSelf, long target)
        {
            AddCommand(new CommandsNetworked.RpcIDUpdateStateGotoAndKill()
            {
                id = id,
                killSelf = killSelf,
                target = target
            });
        }

        /// <summary>
        /// Replaces state id with another state given as an int.
        /// </summary>
        [ClientRpc]
        public void RpcReplaceState(int id, int state)
        {
            AddCommand(new CommandsNetworked.RpcReplaceState() { id = id, state = state});
        }

        /// <summary>
        /// pause is forwarded to control whether the pushed state pauses the one beneath it.
        /// </summary>
        [ClientRpc]
        public void RpcPushNewState(int id, bool pause)
        {
            AddCommand(new CommandsNetworked.RpcPushNewState() { id = id,pause =pause });
        }

        /// <summary>
        /// Uses checkID rather than id; ExtraExitInfo is passed on to the state being popped.
        /// </summary>
        [ClientRpc]
        public void RpcPopState(int checkID, ExtraExitInfo info)
        {
            AddCommand(new CommandsNetworked.RpcPopState() { checkID = checkID, info= info });
        }

        /// <summary>
        /// Sets a single float value on the state named by id.
        /// </summary>
        [ClientRpc]
        public void RpcSetStateFloat(int id, float value)
        {
            AddCommand(new CommandsNetworked.RpcSetStateFloat()
            {
                id = id,
                value = value,
            });
        }

        /// <summary>
        /// The value is a byte, so it reaches the command as a normalized value in 256 steps rather
        /// than a float.
        /// </summary>
        [ClientRpc]
        public void RpcSetAnimNormalizedFloat(int effect, byte value)
        {
            AddCommand(new SetAnimNormalizedFloat()
            {
                effect = effect,
                normalizedFloat = value
            });
        }
        /// <summary>
        /// Builds the same SetAnimNormalizedFloat command with the same fields as
        /// RpcSetAnimNormalizedFloat.
        /// </summary>
        [ClientRpc]
        public void RpcSetAnimNormalizedFloatDupe(int effect, byte value)
        {
            AddCommand(new SetAnimNormalizedFloat()
            {
                effect = effect,
                normalizedFloat = value
            });
        }

        /// <summary>
        /// Full float animator value, unlike the byte-based normalized variant.
        /// </summary>
        [ClientRpc]
        public void RpcSetAnimFloat(int effect, float value)
        {
            AddCommand(new SetAnimFloat()
            {
                effect = effect,
                floatVal=value
            });
        }

        [ClientRpc]
        public void RpcSetAnimInt(int effect, int value)
        {
            AddCommand(new SetAnimInt()
            {
                effect = effect,
                intVal = value
            });
        }

        [ClientRpc]
        public void RpcSetAnimBool(int effect, bool value)
        {
            AddCommand(new SetAnimBool()
            {
                effect = effect,
                boolVal = value
            });
        }

        /// <summary>
        /// Animator triggers are sent by int id, not by name.
        /// </summary>
        [ClientRpc]
        public void RpcSetAnimTrigger(int triggerID)
        {
            AddCommand(new SetAnimTrigger()
            {
                id = triggerID
            });
        }

        /// <summary>
        /// Reset is queued like the set, so a set and a reset keep the order the server sent them.
        /// </summary>
        [ClientRpc]
        public void RpcResetAnimTrigger(int triggerID)
        {
            AddCommand(new ResetAnimTrigger()
            {
                id = triggerID
            });
        }

        /// <summary>
        /// Root motion is switched through the queue too, so it changes in order with the other
        /// animation commands.
        /// </summary>
        [ClientRpc]
        public void RpcSetRootMotion(bool value)
        {
            AddCommand(new SetRootMotion()
            {
                value = value
            });
        } 
      
        /// <summary>
        /// Clearing is itself a queued command, so commands already waiting ahead of it are handled
        /// before the clear runs.
        /// </summary>
        [ClientRpc]
        public void RpcClearCommands()
        {
            AddCommand(new ClearCommands() { });
        }

        /// <summary>
        /// Same as RpcClearCommands, but the command type says goto commands survive.
        /// </summary>
        [ClientRpc]
        public void RpcClearCommandsExceptGoto()
        {
            AddCommand(new ClearCommandsExceptGoto(){});
        }

        /// <summary>
        /// reloadForCommand ties the reload to a command number; forceReload and forceType let the
        /// server pick which weapon reloads.
        /// </summary>
        [ClientRpc]
        public void RpcReloadClip(int reloadForCommand, bool forceReload, WeaponType forceType)
        {
            AddCommand(new ReloadClip()
            {
                reloadForCommand = reloadForCommand,
                forceReload = forceReload,
                forceType = forceType
            });
        }  
        
        /// <summary>
        /// Reports that the item for commandNum was placed and passes its NetworkInstanceId.
        /// </summary>
        [ClientRpc]
        public void RpcNetworkItemPlaced(int commandNum, NetworkInstanceId data)
        {
            AddCommand(new NetworkItemPlaced()
            {
                commandNum = commandNum,
                instanceId = data
            });
        }

        /// <summary>
        /// The new move speed is forwarded as a raw float.
        /// </summary>
        [ClientRpc]
        public void RpcSetMoveSpeed(float newSpeed)
        {
            AddCommand(new SetMoveSpeed()
            {
                moveSpeed = newSpeed
            });
        }

        /// <summary>
        /// Empty command; its type alone carries the out-of-ammo event.
        /// </summary>
        [ClientRpc]
        public void RpcOutOfAmmo()
        {
            AddCommand(new OutOfAmmo()
            {
            });
        }

        /// <summary>
        /// Moves toward destination over lerpTime seconds; no checks on lerpTime here.
        /// </summary>
        [ClientRpc]
        public void RpcLerpTo(Vector3 destination, float lerpTime)
        {
            AddCommand(new LerpTo()
            {
                destination = destination,
                lerpTime = lerpTime
            });
        }

        /// <summary>
        /// Faces dir at once; gravityDir is also passed, so facing can be worked out relative to a
        /// gravity direction other than world down.
        /// </summary>
        [ClientRpc]
        public void RpcFaceDirectionInstant(Vector3 dir, Vector3 gravityDir)
        {
            AddCommand(new CommandsNetworked.FaceDirectionInstant()
            {
                dir = dir,
                gravityDir = gravityDir
            });
        }

        /// <summary>
        /// Holds the facing direction for time seconds, unlike the instant turn above.
        /// </summary>
        [ClientRpc]
        public void RpcSetForceFaceDir(Vector3 dir, float time)
        {
            AddCommand(new CommandsNetworked.SetForceFaceDir()
            {
                dir = dir,
                time = time
            });
        }
    }
}
