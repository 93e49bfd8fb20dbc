/*
 * Plays the ClassName-prefixed taunt and, once it ends, calls EndTaunt and resets antiInfinite.
 */
using UnityEngine;

namespace VALLARIA
{
    public class Misuzu_Taunt : MisuzuState
    {
        protected override string EnterAnim { get { return Enemy.ClassName + "Taunt"; } }

        #region Event Handling

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished()) { return; }
            Enemy.EndTaunt();
            Enemy.antiInfinite.Reset();
        }
        #endregion
    }
}
