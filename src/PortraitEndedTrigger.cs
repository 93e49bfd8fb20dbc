/*
 * Caches the portrait dialog system and prints its IsPlaying value every frame. Update retries the
 * lookup whenever the cached reference is null.
 */
using UnityEngine;

public class PortraitEndedTrigger : MonoBehaviour
{
    UI_PortraitDialogSystem _portraitSystem;
    // Update is called once per frame
    private void Update()
    {
        if (_portraitSystem == null)
        {
            _portraitSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();
            return;
        }

        print(_portraitSystem.IsPlaying);
    }

    private void OnEnable()
    {
        _portraitSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();
    }
}
