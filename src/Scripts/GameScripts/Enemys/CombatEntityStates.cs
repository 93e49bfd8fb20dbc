/*
 * Implements the state-machine states through which a combat entity picks up, holds and throws an
 * object. The abstract base casts Owner to CombatEntity on every access. On entry it plays an
 * animation named from the entity's ClassName plus a suffix, and it routes transitions through the
 * entity's Fsm. Pickup moves to carry-idle once its animation finishes. Carry-idle moves to throw
 * while the Quick input is set. Throw only waits on its animation and never changes state itself.
 */
using UnityEngine;

namespace VALLARIA
{
    public abstract class CombatEntityStates : IState
    {
        public MonoBehaviour Owner { get; set; }

        protected virtual string EnterAnim { get { return string.Empty; } }

        public virtual void OnEnter()
        {
            // An empty EnterAnim skips both the animation and the gravity switch, so only states
            // that name an animation turn gravity on.
            if (EnterAnim == string.Empty) return;

            CombatEntity.PlayAnimation(EnterAnim, 0.0f);
            CombatEntity.EntityPhysics.ApplyGravity = true;
        }

        public virtual void OnUpdate()
        {

        }

        public virtual void OnFixedUpdate()
        {

        }

        public virtual void OnExit()
        {

        }

        /// <summary>
        /// Owner must be a CombatEntity; otherwise this is null and every use of it below throws a
        /// NullReferenceException.
        /// </summary>
        protected CombatEntity CombatEntity { get { return Owner as CombatEntity; } }

        /// <summary>
        /// The priority, -1 by default, is passed unchanged to the entity's Fsm.
        /// </summary>
        protected void ChangeState<T>(int priority = -1) where T : IState, new()
        {
            CombatEntity.Fsm.ChangeState<T>(priority);
        }
    }

    public class CombatEntityObjectPickup : CombatEntityStates
    {
        protected override string EnterAnim { get { return CombatEntity.ClassName + "ObjectPickup"; } }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();


            if(!CombatEntity.IsAnimFinished() ) return;

            ChangeState<CombatEntityObjectCarryIdle>();
        }

    }

    public class CombatEntityObjectCarryIdle : CombatEntityStates
    {
        protected override string EnterAnim { get { return CombatEntity.ClassName + "ObjectCarryIdle"; } }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Polled in OnUpdate, once per rendered frame, rather than in the fixed physics step.
            if (CombatEntity.CombatInput.Quick) ChangeState<CombatEntityObjectThrow>();
        }


        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (!CombatEntity.IsAnimFinished()) return;

        }

    }

    public class CombatEntityObjectThrow : CombatEntityStates
    {
        protected override string EnterAnim { get { return CombatEntity.ClassName + "ObjectThrow"; } }
        
        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            
            if(!CombatEntity.IsAnimFinished() ) return;
        }

    }
}
