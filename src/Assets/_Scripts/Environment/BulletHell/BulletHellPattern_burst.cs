/*
 * Stores Inspector-editable settings for a burst pattern and adds no logic of its own.
 */
using UnityEngine;

namespace VALLARIA
{
    public class BulletHellPattern_burst : BulletHellPattern_base
    {
        public bool ignoreRange = false;
        public int volly = 1;
        public int shotNum = 20;
        public float vollyTime = 1;
        public float bulletspeed = 1f;

        /// <summary>
        /// Paired bounds that default to 70 and 290.
        /// </summary>
        public float fIgnoreRangeMin = 70;
        public float fIgnoreRangeMax = 290;
        public float m_EndDelay = 3f;
    }
}
