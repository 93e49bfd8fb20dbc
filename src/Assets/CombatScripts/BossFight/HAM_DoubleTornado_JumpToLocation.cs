/*
 * Sub-boss state that runs while a sub-boss jumps into the double-tornado position. OnEnter turns
 * on the sub-boss's light beam and switches it from physics and AI to point-target updates. While
 * the state is active, each frame in which the sub-boss's own FSM is in EnemyGetHit forwards that
 * sub-boss's last damage to the combined Hasabe-and-Mami entity and fires a controller vibration.
 * OnExit undoes the movement and AI switches.
 */
using UnityEngine;

namespace VALLARIA
{
    public class HAM_DoubleTornado_JumpToLocation : State<EnemyBaseEntity>
    {
        private HasabeAndMamiBossEntity _HAMEntity;
        private SubBossBaseEntity _MyBoss;

        void Awake()
        {
            // Awake must run before OnEnter, and stateMachineObject must be a
            // HasabeAndMamiBossEntity, because the as-cast otherwise leaves _HAMEntity null.
            _HAMEntity = stateMachineObject as HasabeAndMamiBossEntity;
        }

        protected override void OnEnter()
        {
            // Re-read on every entry, so the state always acts on the sub-boss the combined entity
            // currently points to.
            _MyBoss = _HAMEntity.m_EnemySubBossEntity;

            _MyBoss.TurnOnLightBeam();

            _MyBoss.EnablePhysics(false);

            _MyBoss.EnableUpdateAtPointTarget(true);
            _MyBoss.EnableAI(false);
        }

        protected override void OnUpdate()
        {
            if (_MyBoss.Fsm.IsCurrentState<EnemyGetHit>())
            {
                _MyBoss._TurnOffLightBeam();
                ((HasabeAndMamiBossEntity)MainEntity).DoDamage(_MyBoss.LastDamageInfo, _MyBoss);


                Singleton<VibrationController>.instance.ChangePower(_MyBoss._VibrationHit_low, _MyBoss._VibrationHit_high);
                Singleton<VibrationController>.instance.SetPlayer(CombatEnitityMainManager.PlayerSideIndex,true);
                Singleton<VibrationController>.instance.Activate(_MyBoss._VibrationHitLengthInSec);
            }
        }

        /// <summary>
        /// The light beam is not turned off here; only a hit in OnUpdate turns it off.
        /// </summary>
        protected override void OnExit()
        {
            _MyBoss.EnablePhysics(true);
            _MyBoss.EnableUpdateAtPointTarget(false);



            _MyBoss.EnableAI(true);
          

        }
    }
}
