/*
 * Two parallel boss sequences, a plain phase change and a storm variant, each run an intro, a
 * one-second loop and an end before returning to idle. The intro switches off the AI brain, and
 * only the end step switches it back on. Each step makes the boss unhittable on entry, and the
 * loop's exit leaves that in place for the end step. Every exit in both chains re-enables player
 * controls and makes players hittable again, so players regain control as soon as the intro ends.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaPhaseChange : YamadaState
    {
        public YamadaPhaseChange()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                // Unlike the attack states, these animation names are fixed strings with no
                // Enemy.ClassName prefix.
                return "YamadaPhaseChange";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.AIBrain_SetEnable(false);
            Enemy._CanNotGetHit = true;
        }


        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // The state only moves on after the intro animation reports finished; until then the
            // boss stays unhittable with its AI off.
            if (Enemy.IsAnimFinished())
            {
                ChangeState<YamadaPhaseChangeWait>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy._CanNotGetHit = false;
            // The camera goes back to following the players at the end of the intro, even though
            // the loop and end steps still follow.
            Enemy.CameraControl_SetWhoToFollow_base(BossBaseEntity.CameraFollowingBase.Players);
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
        }
    }


    public class YamadaPhaseChangeWait : YamadaState
    {
        /// <summary>
        /// Seconds spent in the loop; it is reset on entry, so each visit waits just over one
        /// second.
        /// </summary>
        private float fTimeCount;

        public YamadaPhaseChangeWait()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return "YamadaPhaseChange_Loop";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            fTimeCount = 0;
            // Unhittable is set again here because the intro's exit cleared it.
            Enemy._CanNotGetHit = true;
        }


        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // This uses Time.deltaTime, while the WormChi loop uses Time.fixedDeltaTime. The
            // strict comparison means the wait ends on the first step past 1.0.
            fTimeCount += Time.deltaTime;
            if(fTimeCount > 1.0f)
            {
                // This is called just before switching to the end state; the loop's exit then
                // re-enables player controls.
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy();
                ChangeState<YamadaPhaseChangeEnd>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
                
        }
    }

    public class YamadaPhaseChangeEnd : YamadaState
    {
        private float fTimeCount;
        public YamadaPhaseChangeEnd()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return "YamadaPhaseChange_End";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            fTimeCount = 0f;
            Enemy._CanNotGetHit = true;
        }


        public override void OnFixedUpdate()
        {
            // Unlike the intro and loop, this does not call base.OnFixedUpdate.
            if (Enemy.IsAnimFinished())
            {
                ChangeState<EnemyIdle>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            // Clears the boss's invulnerability, turns the AI brain back on and clears its lying
            // flag before idle takes over.
            Enemy._CanNotGetHit = false;
            Enemy.AIBrain_SetEnable(true);
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
            Enemy.SetIsLying(false);
        }
    }




    /// <summary>
    /// Storm intro that follows the same steps as YamadaPhaseChange, with the storm animation.
    /// </summary>
    public class YamadaPhaseChangeStorm : YamadaState
    {
        public YamadaPhaseChangeStorm()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return "YamadaPhaseChangeStorm";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.AIBrain_SetEnable(false);
            Enemy._CanNotGetHit = true;
        }


        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (Enemy.IsAnimFinished())
            {
                ChangeState<YamadaPhaseChangeStormWait>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy._CanNotGetHit = false;
            Enemy.CameraControl_SetWhoToFollow_base(BossBaseEntity.CameraFollowingBase.Players);
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
        }
    }


    /// <summary>
    /// Storm loop with the same one-second wait as YamadaPhaseChangeWait, ending in the storm end
    /// state.
    /// </summary>
    public class YamadaPhaseChangeStormWait : YamadaState
    {
        private float fTimeCount;

        public YamadaPhaseChangeStormWait()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return "YamadaPhaseChangeStorm_Loop";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            fTimeCount = 0;
            // As in the plain loop, unhittable is set again because the storm intro's exit cleared
            // it.
            Enemy._CanNotGetHit = true;
        }


        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            fTimeCount += Time.deltaTime;
            if (fTimeCount > 1.0f)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy();
                ChangeState<YamadaPhaseChangeStormEnd>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);

        }
    }

    /// <summary>
    /// Storm end that performs the same restoration on exit as YamadaPhaseChangeEnd before idle.
    /// </summary>
    public class YamadaPhaseChangeStormEnd : YamadaState
    {
        private float fTimeCount;
        public YamadaPhaseChangeStormEnd()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return "YamadaPhaseChangeStorm_End";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            fTimeCount = 0f;
            Enemy._CanNotGetHit = true;
        }


        public override void OnFixedUpdate()
        {
            if (Enemy.IsAnimFinished())
            {
                ChangeState<EnemyIdle>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy._CanNotGetHit = false;
            Enemy.AIBrain_SetEnable(true);
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
            Enemy.SetIsLying(false);
        }
    }
}
