/*
 * Enemy AI state with no behaviour of its own beyond its base.
 */
using UnityEngine;


namespace VALLARIA
{
    public class AI_GrabbedPlayer : EnemyAIState
    {
        public AI_GrabbedPlayer()
        {
        }
    
    
    }
}
