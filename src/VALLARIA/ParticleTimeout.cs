/*
 * Gathers the particle systems under the object once, at Start. Each Update then checks them and
 * destroys the GameObject on the first frame that none is alive, which is the very first frame if
 * there are none.
 */
using UnityEngine;

namespace VALLARIA
{
    // Destroys its object once every particle system under it has finished.
    public class ParticleTimeout : MonoBehaviour
    {
        private ParticleSystem[] _particles;

        private void Start()
        {
            _particles = GetComponentsInChildren<ParticleSystem>();
        }

        private void Update()
        {
            for (int i = 0; i < _particles.Length; i++)
            {
                if (_particles[i] != null && _particles[i].IsAlive(true))
                {
                    return;
                }
            }

            Destroy(gameObject);
        }
    }
}
