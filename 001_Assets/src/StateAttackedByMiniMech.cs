/*
 * A movement-layer AI state that pins this entity while a mini mech attacks it, ignoring input and
 * most messages. It moves through jumping, attacking and knocked-off phases: MechHasFinishedJump
 * starts the attack, four seconds later the knocked-off phase begins, and five seconds after that
 * (or on a "Stomp" animation event) the mini mech takes fatal damage and the state finishes. A
 * callback registered on the mini mech in the constructor and removed in DoPop calls ForceStop
 * when the attack is cancelled. A 30-second emergency deadline ends the state whatever its phase.
 */
using System;
using UnityEngine;

// Summary:    This is an AI state from when the Ai is being attacked by a minimech

public class StateAttackedByMiniMech : State
{
   private AIEntity m_MiniMech;
   private float m_Timer;
   private float m_BeingAttackedTime = 4.0f;
   private Vector3 m_AttackDirection;
   private float m_EmergencyExit;
   /// <summary>
   /// Becomes true once the pounce animation starts; while it is still true at DoPop, the
   /// mech-destroy trigger is fired there.
   /// </summary>
   private bool m_NeedsExit;

   private enum AttackedState
   {
      mechJumping,
      mechAttacking,
      mechKnockedOff,
      finished
   }
   /// <summary>
   /// Starts as mechJumping, the first enum value, whose logic does nothing, so the state waits
   /// until MechHasFinishedJump is called.
   /// </summary>
   private AttackedState m_State;

	public StateAttackedByMiniMech( Transform _owner, AIEntity miniMech ) : base( _owner, false, 0 )
	{
      Log( "Attacked by minimech " + miniMech );
      m_Layer = StateLayer.MOVEMENT;
      m_MiniMech = miniMech;
      // Horizontal unit vector from the mini mech to this entity, later passed to
      // FaceDirectionInstant.
      m_AttackDirection = m_AIEntity.transform.position - m_MiniMech.transform.position;
      m_AttackDirection.y = 0;
      m_AttackDirection.Normalize();
      // Deadline is 30 seconds after construction, checked at the top of Update.
      m_EmergencyExit = Time.timeSinceLevelLoad + 30;
      miniMech.RegisterEventCallback(AIEventNotification.CancelMiniMeckAttack, miniMechDead);
   }

   public void miniMechDead( AIEntity _target, AIEventNotification _event )
   {
      m_NeedsExit = false;
      m_AIEntity.SetAnimTrigger( AIEntity.m_APMechDestroy, false );
      this.ForceStop(false);
   }

   public override bool OnResume( State _state )
   {
      SetTaskImportance(ActionPriority.IgnoreAllElse);
      return true;
   }

   public override void OnPush()
   {
      Log( "AttackedMyMinimech:Set ignoreinput" );
      SetTaskImportance(ActionPriority.IgnoreAllElse);
      m_AIEntity.m_IgnoreInput = true;
   }

   protected override void DoPop()
   {
      if ( m_NeedsExit )
      {
         m_AIEntity.SetAnimTrigger( AIEntity.m_APMechDestroy, false );
      }


      if ( DebugOptions.ms_DebugEnabled )
      {
         Log( "AttackedMyMinimech DoPop:Clear ignoreinput" );
      }
      // Undoes the input lock set in OnPush and switches root motion off.
      m_AIEntity.m_IgnoreInput = false;
      m_AIEntity.SetRootMotion( false, false );
      // Unregistered here so a cancel raised after the pop no longer calls miniMechDead.
      m_MiniMech.UnRegisterEventCallback(AIEventNotification.CancelMiniMeckAttack, miniMechDead);
   }

   public override void OnReplaced( State _state )
   {
      Debug.LogWarning( "Shouldn't be able to replace this state" );
   }

   public override bool Update()
   {
      if ( Time.timeSinceLevelLoad > m_EmergencyExit )
      {
         VelleZo.LogErrorSQL( " Emergency Exit StateAttackByMiniMech  state: " + m_State, null );
         m_NeedsExit = false;
         m_AIEntity.SetAnimTrigger( AIEntity.m_APMechDestroy, false );
         // Returning false, as the finished case does, tells the caller the state is done.
         return false;
      }
      switch ( m_State )
      {
         case AttackedState.mechJumping:
            MechJumpingLogic();
            break;
         case AttackedState.mechAttacking:
            MechAttackingLogic();
            break;
         case AttackedState.mechKnockedOff:
            MechKnockedOffLogic();
            break;
         case AttackedState.finished:
            return false;
      }
      return true;
   }

   private void MechJumpingLogic()
   {
   }

   private void MechAttackingLogic()
   {
      m_Timer += Time.deltaTime;
      // The timer is reset on the switch, so the knocked-off phase counts its own 5 seconds: Stomp
      // fires about 9 seconds after the jump finished.
      if ( m_Timer >= m_BeingAttackedTime )
      {
         m_Timer = 0;
         m_State = AttackedState.mechKnockedOff;
         m_AIEntity.SetRootMotion( true, false );
         m_AIEntity.SetAnimTrigger( AIEntity.m_APMechDestroy, false );
         m_NeedsExit = false;
      }
   }

   private void MechKnockedOffLogic()
   {
      m_Timer += Time.deltaTime;
      if ( m_Timer >= 5f )
      {
         Stomp();
      }
   }

   private void Knockoff()
   {
      // Looks up the attack state on the mini mech's own stack; if it is gone, logs an error and
      // skips the knock-off.
      var s = (StateMiniMechAttack)m_MiniMech.m_Stack.Find( typeof( StateMiniMechAttack ), false );
      if ( s == null )
      {
         Debug.LogError( "Somehow the minimech is nolonger attacking: " + m_MiniMech.name + ", " + m_Owner.name, m_Owner.transform );
         return;
      }
      s.KnockedOff();
   }

   private void Stomp()
   {
      var h = m_MiniMech.GetComponent<Health>();
      // Damage of 1000 of the fatal ammo type, aimed from the mini mech toward the owner and
      // credited to this entity's UID.
      h.Do_damage( new Damage_data( WeaponAmmoType.fatal, 1000, 0, m_Owner, 0, 0, (m_Owner.position - m_MiniMech.transform.position).normalized, m_AIEntity.m_UID ), true );

      m_State = AttackedState.finished;
   }

   public void MechHasFinishedJump()
   {
      Log( " MechHasFinishedJump " );
      m_AIEntity.FaceDirectionInstant( m_AttackDirection, false );
      m_AIEntity.SetAnimTrigger( AIEntity.m_APMechPounce, false );
      m_NeedsExit = true;
      m_AIEntity.SetRootMotion( true, false );
      m_State = AttackedState.mechAttacking;
      m_Timer = 0;
   }

   public override bool CanPushState( State s )
   {
      // Only death and knock-back may interrupt this state; any other push is refused.
      if ( s is Die || s is StateKnockBack )
      {
         return true;
      }
      return false;
   }

   public override bool HandleMessage( Message _msg )
   {
      if ( DebugOptions.ms_DebugEnabled )
      {
         Log( GetName() + " gets message " + _msg.m_Type + "  from " + _msg.m_Cause );
      }
      if ( (_msg.m_Type == EventMessageType.ANIM_EVENT) && (_msg.m_String == "Stomp") )
      {
         //we don't need to search the stack, we already know who ordered this attack
         Stomp();
         return true;
      }
      if ( (_msg.m_Type == EventMessageType.ANIM_EVENT) && (_msg.m_String == "Knockoff") )
      {
         //we don't need to search the stack, we already know who ordered this attack
         Knockoff();
         return true;
      }
      // Investigation requests are swallowed by returning true so the entity does not react to
      // them mid-attack; other messages return false.
      switch ( _msg.m_Type )
      {
         case EventMessageType.ACTION_NEED_TO_INVESTIGATE:
         case EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE:
         case EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY:
         case EventMessageType.INVESTIGATION_REQUIRED:
            return true;
      }

      return false;
   }
}
