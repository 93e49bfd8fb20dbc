/*
 * Enemy AI state with no behaviour of its own: entry, update and exit only run the base-class
 * steps.
 */
using UnityEngine;
using UnityEngine.AI;

namespace VALLARIA
{
    public class AI_PathFinding : EnemyAIState
    {
        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
