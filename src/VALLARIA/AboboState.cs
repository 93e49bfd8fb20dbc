/*
 * Abobo state base. Enemy is null unless the owner is an AboboEntity.
 */
using UnityEngine;
using UnityEngine.AI;

namespace VALLARIA
{
    public abstract class AboboState : EnemyStates
    {
        protected AboboEntity Enemy { get { return Owner as AboboEntity; } }
    }
}
