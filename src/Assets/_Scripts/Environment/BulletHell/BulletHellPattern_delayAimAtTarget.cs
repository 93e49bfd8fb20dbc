/*
 * Stores Inspector-editable settings for a delayed, aimed pattern and adds no logic; the bounce
 * count is inherited from the base class.
 */
using UnityEngine;

namespace VALLARIA
{
    public class BulletHellPattern_delayAimAtTarget : BulletHellPattern_base
    {
        public int shotNum = 5;
        public float m_AllShootDuration = 2;
        public float delayTime = 3;
        public float bulletspeed = 1f;
        public float m_fShowWarning = 3;
        public bool m_bFollowTarget = true;
        public float m_EndDelay = 3f;
        public bool m_bTurnOnMuzzleUntilFire = false;
    }
}
