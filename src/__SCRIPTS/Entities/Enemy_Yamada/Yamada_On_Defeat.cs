/*
 * Yamada defeat step that plays the getup animation; once IsAnimFinished reports true, it calls
 * Defeat_StartAnimation instead of changing state from here.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaDefeatGetup : YamadaState
    {
        public YamadaDefeatGetup()
        {

        }

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "Getup";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
        }


        public override void OnFixedUpdate()
        {
            if (Enemy.IsAnimFinished() == false) return;

            Enemy.Defeat_StartAnimation();         
        }

    }
}
