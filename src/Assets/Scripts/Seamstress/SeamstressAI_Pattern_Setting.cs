/*
 * Holds an inspector-set sequence of AI_Action values covering moves to a side or the center,
 * several firing patterns, aiming at the player and a reflector shot.
 */
using UnityEngine;

namespace VALLARIA
{
    public class Seamstress_AIPattern : MonoBehaviour
    {

        public enum AI_Action
        {
            DoNext,
            FlyLeft,
            FlyCenter,
            FlyRight,

            FireDownSprayPattern_OneAtATime,
            FireAllDirection_OneBulletAtATime,
            FireDownSprayPattern_AllAtOnceGroup,
            FireAllDirection_Spiral,

            AimAtPlayer_Track,
            AimAtPlayer_Warning,

            FireReflectorShot,


        }

        public AI_Action[] m_All_AIAction;
    }
}
