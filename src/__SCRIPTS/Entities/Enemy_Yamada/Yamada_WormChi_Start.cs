/*
 * Three-state chi attack: the start plays once with the boss unhittable, the loop holds for a
 * fixed time, and the end makes the boss hittable and returns to idle. Each state hands over to
 * the next one itself.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaWormChi_Start : YamadaState
    {
        public YamadaWormChi_Start()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "WormChi_Start";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.None);
            Enemy._CanNotGetHit = true;
        }


        public override void OnFixedUpdate()
        {
            if (Enemy.IsAnimFinished() == false) return;

            ChangeState<YamadaWormChi_Loop>();
        }

    }


    public class YamadaWormChi_Loop : YamadaState
    {
        private float fTimePlaying = 0f;
        /// <summary>
        /// The default of 1 is overwritten with 9 on every entry, so the loop holds for 9 seconds
        /// of fixed steps.
        /// </summary>
        private float fHowLongToHold = 1f;
        public YamadaWormChi_Loop()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "WormChi_Loop";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            fTimePlaying = 0;
            Enemy.ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.None);

            fHowLongToHold = 9f;

        }


        public override void OnFixedUpdate()
        {
          
            // Adds Time.fixedDeltaTime on each call; for example, at 0.02 s per step, 9 s is
            // reached after about 450 calls.
            fTimePlaying += Time.fixedDeltaTime;
            if (fTimePlaying >= fHowLongToHold)
            {
                ChangeState<YamadaWormChi_End>();
            }

        }

        public override void OnExit()
        {
            // Leaving the loop calls _ANIMATION_WormChi_End on the enemy and skips base.OnExit.
            Enemy._ANIMATION_WormChi_End();
        }
    }

    public class YamadaWormChi_End : YamadaState
    {
        public YamadaWormChi_End()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "WormChi_End";
            }
        }

        /// <summary>
        /// Overrides OnEnter without calling base.OnEnter, and makes the boss hittable at the start
        /// of the end animation rather than after it.
        /// </summary>
        public override void OnEnter()
        {
            Enemy._CanNotGetHit = false;
        }


        public override void OnFixedUpdate()
        {
            if (Enemy.IsAnimFinished() == false) return;

            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();
            // AttackFinish runs only if the end animation completed before the exit.
            if (Enemy.IsAnimFinished() == false) return;

            Enemy.AttackFinish();
        }
    }

  
}
