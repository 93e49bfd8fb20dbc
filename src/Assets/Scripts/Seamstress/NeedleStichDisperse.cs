/*
 * Fits a disperse effect to a length and angle: each emitting child particle system is stretched
 * on shape X by scale and gets one burst at time zero, sized from Bursts times scale.
 */
using UnityEngine;

public class SeamstressNeedleDisperseVfx : MonoBehaviour
{

    public int[] Bursts;
    public void Setup( float scale, float rotation )
    {
        var systems = GetComponentsInChildren<ParticleSystem>();
        for(int i = 0; i < systems.Length; i++)
        {
            var sys = systems[i];

            if( sys.emission.enabled )
            {
                // Bursts is indexed by position among all child systems, disabled ones included,
                // so emitters past its end keep their authored settings.
                if( i >= Bursts.Length )
                    continue;

                var burstCount = Bursts[i];
                var shape = sys.shape;
                shape.scale = new Vector3(scale, shape.scale.y, shape.scale.z);
                // Example: Bursts[i] = 10 and scale 1.5 give a burst of 15 particles.
                sys.emission.SetBurst(0, new ParticleSystem.Burst(0f, burstCount * scale));
            }  
        }

        if( systems.Length > 0 )
            systems[0].transform.rotation = Quaternion.AngleAxis(rotation, Vector3.forward);
    }
}
