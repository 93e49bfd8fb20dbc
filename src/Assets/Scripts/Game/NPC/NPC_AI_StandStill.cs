/*
 * NPC behaviour states on the enemy AI state machine. StandStill idles, and once more than two
 * seconds have passed it either switches to MoveForward or calls NPC.FindDestinationAndGo.
 * MoveForward feeds horizontal input in a stored direction on each fixed tick, and on exit
 * reverses that direction. MoveToPoints paths toward the NPC's destination object and returns to
 * StandStill when movement stops.
 */
using UnityEngine;

namespace VALLARIA
{
   public class NPC_AI_State : EnemyAIState
   {
      /// <summary>
      /// The 'as' cast yields null if Owner is not an NPCEntity.
      /// </summary>
      protected NPCEntity NPC { get { return Owner as NPCEntity; } }
   }

   public class NPC_AI_StandStill : NPC_AI_State
   {
      public float fTimePassed;
      /// <summary>
      /// Latches after a hand-off so later ticks in this state do nothing, and OnEnter clears it.
      /// </summary>
      bool bStop;
      public override void OnEnter()
      {
         base.OnEnter();
         fTimePassed = 0;
         bStop = false;
      }

      public override void OnFixedUpdate()
      {
         base.OnFixedUpdate();

         if (bStop)
         {
            return;
         }

         if (NPC._WhatActionDoesNPCTake == NPCEntity.NPC_Actions.StandStill)
         {
            return;
         }

         fTimePassed += Time.fixedDeltaTime;
         if (fTimePassed > 2)
         {
            switch (NPC._WhatActionDoesNPCTake)
            {
               case NPCEntity.NPC_Actions.StandStill:
               {
                  break;
               }
               case NPCEntity.NPC_Actions.WalkInOneDirection_TurnArround:
               {
                  ChangeState<NPC_AI_MoveForward>();
                  bStop = true;
                  break;
               }
               case NPCEntity.NPC_Actions.SpecialWayPoint:
               {
                  // On failure the timer restarts, so the next attempt comes after another two
                  // seconds rather than every tick.
                  bool bCanGo = NPC.FindDestinationAndGo();
                  if (bCanGo)
                  {
                     bStop = true;
                  }
                  else
                  {
                     // try next tick...
                     fTimePassed = 0;
                  }
                  break;
               }
            }
         }
      }
   }

   public class NPC_AI_MoveForward : NPC_AI_State
   {
      public override void OnEnter()
      {
         base.OnEnter();

         // Zero means no direction yet, so the first walk follows the facing sign.
         if (NPC._NPC_DirectionToWalk == 0)
         {
            NPC._NPC_DirectionToWalk = NPC.Facing.FacingSign;
         }
      }

      public override void OnFixedUpdate()
      {
         base.OnFixedUpdate();

         EnemyInput.Move(nHorizontalDir: NPC._NPC_DirectionToWalk);
         NPC._TurnAroundOnCollsion = false;

      }

      public override void OnExit()
      {
         base.OnExit();

         EnemyInput.Move();

         // Negating keeps the value nonzero, so the next OnEnter keeps it and the NPC walks back,
         // e.g. 1 becomes -1.
         NPC._NPC_DirectionToWalk = -NPC._NPC_DirectionToWalk;


      }
   }

   public class NPC_AI_MoveToPoints : NPC_AI_State
   {
      public override void OnEnter()
      {
         base.OnEnter();
         // gå till punkten
         Enemy.mNavMeshAgent.ResetPath(NPC._NPC_Destination.transform.position);


      }

      public override void OnFixedUpdate()
      {
         base.OnFixedUpdate();

         bool bMoving = NavMesh_NavMeshAgentMove(-0.1f, 0.1f, DoInputToMoveInRange, true, NPC._NPC_Destination.transform.position);

         // Leaving for StandStill begins its two-second wait again.
         if (!bMoving)
         {
            ChangeState<NPC_AI_StandStill>();
         }

      }

      public override void OnExit()
      {
         base.OnExit();

         EnemyInput.Move();
      }
   }
}
