/*
 * Base for Misuzu states; Enemy casts Owner with as, null on mismatch.
 */
using UnityEngine;

namespace VALLARIA
{
    public abstract class MisuzuState : EnemyStates
    {
        protected MisuzuEntity Enemy { get { return Owner as MisuzuEntity; } }
    }
}
