/*
 * Drives Riki's comb and shadow combo. Firing the comb subscribes to its hit and disappear events.
 * A miss, or a hit on anything other than a CombatEntity, switches the move to its failed variant.
 * A real hit records how far the comb travelled and starts a coroutine that fires each shadow
 * prefab in turn over that same distance. The last shadow tells the player it was thrown and pins
 * the player to it while the teleport state is current. When it hits or disappears, it moves the
 * player to its position and reports the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    public class RikiProjectileController : AboboProjectileController
    {
        private Player _myPlayer;


        private BulletProjectile_OtherCollisionAndTimer _projectile;
        private bool _fired;

        private GameObject _myProjectile_Comb;

        [SerializeField]
        [BoxGroup("RikiProjectileController")]
        private float _Speed_X = 10f;

        [SerializeField]
        [BoxGroup("RikiProjectileController")]
        private float _InbetweenTime = .25f;

        [SerializeField]
        [BoxGroup("RikiProjectileController")]
        private GameObject[] m_Prefab_RikiShadowProjectiles;

        /// <summary>
        /// Distance the comb covered before it hit. Each shadow is destroyed after travelling the
        /// same distance.
        /// </summary>
        private float _ComHitDistance;

        /// <summary>
        /// Set while the final shadow is in flight; it drives the position pinning in Update.
        /// </summary>
        private bool bLastProjectile;
        private BulletProjectile_OtherCollisionAndTimer lastProjectile;

        private void Awake()
        {
            _myPlayer = GetComponentInParent<Player>();
        }

        public override GameObject FireProjectile(int nFacing = 1, TeamType inTeamType = TeamType.Enemy)
        {
            // Reset on each fire, so pinning stays off until a new last shadow is thrown.
            bLastProjectile = false;
            var temp = base.FireProjectile(nFacing, inTeamType);
            _projectile = temp.GetComponent<BulletProjectile_OtherCollisionAndTimer>();
            _projectile.OnDisappear += CombProjectileDisappere_Callback;
            _projectile.OnHitSomething += CombProjectileHitSomething_Callback;

            return temp;
        }

        private void CombProjectileHitSomething_Callback(BulletProjectiles whatBullet, IDamageable whatWasDamaged)
        {
            // Unsubscribe from the callbacks after we no longer need it.  
            _projectile.OnDisappear -= CombProjectileDisappere_Callback;
            _projectile.OnHitSomething -= CombProjectileHitSomething_Callback;

            // Saved before _projectile is cleared, because the shadow coroutine reads it.
            _ComHitDistance = _projectile.GetDistanceTravelX();
            _projectile = null;

            CombatEntity ce = whatWasDamaged as CombatEntity;
            // Hitting something that is not a CombatEntity counts as a miss.
            if (ce == null)
            {
                PlayFailed();
                return;
            }
            CombHit();
        }

        private void CombProjectileDisappere_Callback(BulletProjectiles whatBullet)
        {

            // Unsubscribe from the callbacks after we no longer need it.
            _projectile.OnDisappear -= CombProjectileDisappere_Callback;
            _projectile.OnHitSomething -= CombProjectileHitSomething_Callback;
            _projectile = null;

            PlayFailed();
        }


        private void LastShadowProjectileHitSomething_Callback(BulletProjectiles whatBullet, IDamageable whatWasDamaged)
        {
            LastShadowFinish(whatBullet);
            LastProjectileEnds(true);

        }

        private void LastShadowProjectileDisappere_Callback(BulletProjectiles whatBullet)
        {
            LastShadowFinish(whatBullet);
            LastProjectileEnds(false);
        }

        private void LastShadowFinish(BulletProjectiles lastBullet)
        {
            BulletProjectile_OtherCollisionAndTimer projectile = lastBullet as BulletProjectile_OtherCollisionAndTimer;
            if (projectile != null)
            {
                // Unsubscribe from the callbacks after we no longer need it.
                projectile.OnDisappear -= LastShadowProjectileDisappere_Callback;
                projectile.OnHitSomething -= LastShadowProjectileHitSomething_Callback;
                // The player is moved to where the last shadow ended, whether it hit or not.
                _myPlayer.transform.position = lastBullet.transform.position;
            }

            bLastProjectile = false;
        }


        private void PlayFailed()
        {
            // This applies only while the shadow combo is the current move; otherwise a miss
            // changes nothing.
            if (_myPlayer.CurrentMove.MoveName.Equals("RikiShadowCombo"))
            {
                MoveDescription fail = _myPlayer.CharacterDescription.Moves["RikiShadowCombo_Failed"];
                _myPlayer.CurrentMove = fail;
                _myPlayer.PublicChangeToAttackState();
            }
        }

        private void CombHit()
        {
            StartCoroutine(CoCombHit());
        }

        IEnumerator CoCombHit()
        {

            // Waits one frame before the first shadow fires.
            yield return null;
            // With an empty prefab array nothing fires, and the player is never told that a last
            // shadow was thrown.
            for (int i = 0; i < m_Prefab_RikiShadowProjectiles.Length; i++)
            {

                // Not sure this check is necessary, but leaving it incase it was put in for some other reason.
                if (_myPlayer.CurrentMove.MoveName.Equals("RikiShadowCombo") && _myPlayer.Fsm.IsCurrentState<PlayerAttack>())
                {
                    // Each shadow starts at offset zero and moves at _Speed_X in the facing
                    // direction.
                    GameObject goFireProjectile = FireProjectile_Input(Vector3.zero, new Vector3(_Speed_X * _myPlayer.Facing.FacingSign, 0f, 0f),_myPlayer.Facing.FacingSign, _myPlayer.Team.TeamType, m_Prefab_RikiShadowProjectiles[i]);
                    BulletProjectile_OtherCollisionAndTimer newProjectile = goFireProjectile.GetComponent<BulletProjectile_OtherCollisionAndTimer>();
                    newProjectile._DistanceTravelToDestroy = _ComHitDistance;

                    // Only the final shadow gets the callbacks, and each earlier one is followed
                    // by a wait. Three prefabs with 0.25 s between them fire at 0, 0.25 and 0.5 s
                    // after the first frame.
                    if (i >= m_Prefab_RikiShadowProjectiles.Length - 1)
                    {
                        newProjectile.OnDisappear += LastShadowProjectileDisappere_Callback;
                        newProjectile.OnHitSomething += LastShadowProjectileHitSomething_Callback;
                        lastProjectile = newProjectile;
                        LastProjectileThrown();
                    }
                    else
                    {
                        yield return new WaitForSeconds(_InbetweenTime);
                    }
                }
                else
                {
                    // If interrupted, no longer run coroutine.
                    yield break;
                }
            }
        }

        private void Update()
        {
            if (bLastProjectile)
            {
                // The player follows the last shadow only while the teleport start state is
                // current.
                if (_myPlayer.Fsm.IsCurrentState<PlayerRiki_ProjectileStarts>())
                {
                    if (lastProjectile != null)
                        _myPlayer.transform.position = lastProjectile.transform.position;
                }
            }
        }


        private void LastProjectileThrown()
        {
            bLastProjectile = true;
            _myPlayer.RikiProjectile_LastProjectileThrown();
        }

        private void LastProjectileEnds(bool bHitSomething)
        {
            _myPlayer.RikiProjectile_LastProjectileFinish(bHitSomething);
        }
    }
}
