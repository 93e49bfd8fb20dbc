/*
 * Trigger volume dropped along the worm's path. It finds a Player among the entering collider's
 * parents, and only when a player is found and someone is subscribed does it play the optional hit
 * sound and raise PlayerDetected. It passes itself as sender, which the controller uses to find
 * its place in the trail.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaWormChiDetector : MonoBehaviour
    {
        public delegate void PlayerDetectedHandler(YamadaWormChiDetector sender, Player player);
        public event PlayerDetectedHandler PlayerDetected;

        [SerializeField, FMODUnity.EventRef]
        string _hitSFX = string.Empty;

        void TriggerPlayerDetected(Player player)
        {
            if(PlayerDetected != null && player != null)
            {
                if (!string.IsNullOrEmpty(_hitSFX))
                {
                    RCGAudio.instance.PlayOneShot(_hitSFX, default(Vector3));
                }

                PlayerDetected(this, player);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            Player player = other.GetComponentInParent<Player>();
            if(player)
            {
                TriggerPlayerDetected(player);
            }
        }
    }
}
