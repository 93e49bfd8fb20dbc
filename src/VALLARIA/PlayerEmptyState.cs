/*
 * A player state that does nothing on entry, skipping the base entry logic as well.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerEmptyState : PlayerStates
    {
        public override void OnEnter()
        {
        }
    }
}
