/*
 * Abstract base for enemy AI states owned by an AboboEntity, exposing that entity, its EnemyInput
 * and its navmesh agent, with an empty enter animation; the lifecycle overrides only forward to
 * the base.
 */
using UnityEngine;

namespace VALLARIA
{
    public abstract class AboboAIState : EnemyAIState
    {
        protected AboboEntity Enemy
        {
            // The "as" cast yields null when Owner is not an AboboEntity, in which case
            // NavMeshAgent throws on access.
            get { return Owner as AboboEntity; }
        }

        protected EnemyInput EnemyInput
        {
            // GetComponent runs on every access; nothing is cached.
            get { return Owner.GetComponent<EnemyInput>(); }
        }

        protected EnemyNavMeshAgent NavMeshAgent
        {
            get { return Enemy.mNavMeshAgent; }
        }

        protected override string EnterAnim
        {
            get
            {
                return string.Empty;
            }
        }

        protected void DebugLog(string szDebug)
        {
            Debug.LogFormat("<color=#999900ff>EnemyAIState = </color>{0}", szDebug);
        }

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
