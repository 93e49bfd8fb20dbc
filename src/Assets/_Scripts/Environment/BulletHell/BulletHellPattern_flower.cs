/*
 * Stores Inspector-editable flower pattern settings in two groups and adds no logic.
 */
using UnityEngine;

namespace VALLARIA
{
    public class BulletHellPattern_flower : BulletHellPattern_base
    {
        public Vector2[] m_AngleRangeToFire;

        public int directions = 6;
        public float rotTime = 5;
        public float waitTime = .1f;
        public float bulletspeed = 1f;

        /// <summary>
        /// Header only labels the fields below it in the Inspector and changes no values.
        /// </summary>
        [Header("Version 2")]
        public int m_nBulletPerBurst = 10;
        public int m_nAmountOfBurst = 3;
        public int m_nBulletGapBetweenBurst = 5;
        public int[] m_nInnerGapBetweenBurst;
        public float m_EndDelay = 3f;
    }
}
