/*
 * An attack state that moves like NOIZE_State_Move and adds one named callback with a time and an
 * argument.
 */
using UnityEngine;

namespace VALLARIA
{
    [CreateAssetMenu(fileName = "NOIZE_State", menuName = "Assets/Bosses/NOIZE_State_Attack", order = 1)]
    public class NOIZE_State_Attack : NOIZE_State_Move
    {
        public float CallbackTime;
        public string CallbackName;
        public string CallbackArgument;
        public bool CallbackCalled;

        public override void ChangeToThisState(Vector3 _position)
        {
            base.ChangeToThisState(_position);
            // Clearing the flag after the base setup lets the callback fire again on every entry
            // into this state.
            CallbackCalled = false;
        }
    }
}
