/*
 * Declares public fields with defaults for a subclass of BulletHellPattern_base; Unity serializes
 * them and shows them in the Inspector.
 */
using UnityEngine;

using RalleLio;

namespace VALLARIA
{
    public class BulletHellPattern_spiral : BulletHellPattern_base
    {
        public int shotNum = 20;
        public int volly = 1;
        public float shotTime = .1f;
        public bool clockwise = true;
        public float bulletspeed = 1;
        public float m_EndDelay = 3;
    }
}
