/*
 * Reacts once to a Player touching this trigger: it records the moment for this GameObject,
 * invokes OnPlayerTouched, then plays the optional sound and world VFX at this position.
 */
using VALLARIA;
using UnityEngine;
using UnityEngine.Events;

public class ScaredyCatEntity : Entity
{
    [SerializeField]
    private GameObject _collectVFX;

    [SerializeField, FMODUnity.EventRef]
    private string _collectSFX = string.Empty;

    [SerializeField]
    private UnityEvent OnPlayerTouched = new UnityEvent();

    private void OnTriggerEnter(Collider other)
    {
        Player p = other.gameObject.GetComponent<Player>();

        // The moment is recorded before the effects run, so any later touch finds it has already
        // happened and is ignored.
        if (p && RCG_Moments.HasMomentHappened(this.gameObject) == false)
        {
            //record the moment
            RCG_Moments.RecordMoment(this.gameObject);

            OnPlayerTouched.Invoke();

            if (!string.IsNullOrEmpty(_collectSFX))
            {
                RCGAudio.instance.PlayOneShot(_collectSFX);
            }

            if (_collectVFX != null)
            {
                quaveLia.VfxManager.Get.PlayInWorld(_collectVFX, quaveLia.VfxManager.Flags.NoAutoKill, transform.position, true);
            }
        }

    }
}
