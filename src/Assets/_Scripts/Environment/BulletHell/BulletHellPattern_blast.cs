using UnityEngine;

namespace VALLARIA
{
    public class BulletHellPattern_base : MonoBehaviour
    {
        public int HowManyBounceBeforeDestroy;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
    public class BulletHellPattern_blast: BulletHellPattern_base
    {
        public int shotNum = 20;
        public int volly = 1;
        public float spread = 120;
        public float shotTime = .1f;
        public float bulletspeed = 1f;
        public float m_EndDelay = 3f;
    }
}
