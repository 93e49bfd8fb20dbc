/*
 * Describes one state of the NOIZE boss as an editor asset: its state value, entry rule, timing,
 * animations, optional end animation and optional dialog line. CanEnter decides from positions
 * whether the state may start, and ChangeToThisState resets its timer when it does.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    [CreateAssetMenu(fileName = "NOIZE_State_", menuName = "Assets/Bosses/NOIZE_State", order = 1)]
    public class NOIZE_State : ScriptableObject
    {
        public string StateName;

        public NOIZE_Controller.NOIZEEntityStates State;
        public NOIZE_Controller.NOIZEEntityEntryConditional EntryCondition;

        public float TimeInState;
        /// <summary>
        /// Runtime counter kept on the asset; ChangeToThisState sets it back to zero.
        /// </summary>
        public float TimeInStateTimer;
        public bool Damageable;
        public AnimationClip Animation;
        public bool HasEndAnimation;
        [ShowIf("HasEndAnimation")]
        public AnimationClip EndAnimation;
        [ShowIf("HasEndAnimation")]
        public float TimeInStateEndAnimation;
        [ShowIf("HasEndAnimation")]
        public bool PlayingEndAnimation;
        public bool HasDialogMessage;
        [ShowIf("HasDialogMessage")]
        public DialogTypes DialogType;
        [ShowIf("HasDialogMessage")]
        public int DialogMessage;
        [ShowIf("HasDialogMessage")]
        public bool RandomDialogMessage;
        [ShowIf("HasDialogMessage")]
        public Vector2 RandomDialogMessageRange;

        public bool HasGuitar = true;

        public bool CanEnter(Vector3 _playerPos, Vector3 _noizePos, float _minDis)
        {
            // Nothing allows entry at any distance; otherwise the test is strict, so a distance of
            // 3 with a minimum of 3 fails.
            return EntryCondition == NOIZE_Controller.NOIZEEntityEntryConditional.Nothing ? true : Vector3.Distance(_playerPos, _noizePos) < _minDis;
        }

        /// <summary>
        /// The base version ignores the position.
        /// </summary>
        public virtual void ChangeToThisState(Vector3 _position)
        {
            TimeInStateTimer = 0;
        }
    }
}
