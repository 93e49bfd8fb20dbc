/*
 * Marks a spawn location and holds the target mode copied to entities spawned there.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{
    public class FloatingChasingObjectSpawnPoints : MonoBehaviour
    {
        public FloatingChasingEntity.WhichToTarget mWhichToTarget = FloatingChasingEntity.WhichToTarget.MostLeftOfScreen;
    }
}
