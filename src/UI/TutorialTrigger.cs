using System.Collections;
using UnityEngine;

// Shows its tutorial card once per save: the tutorial's event marks it as seen.
public class TutorialTrigger : MonoBehaviour
{
    [SerializeField]
    private RCG_Event   _tutorialEvent;
    [SerializeField]
    private string      _titleKey;
    [SerializeField]
    private string      _descriptionKey;
    [SerializeField]
    private Sprite      _image;

    // True once this trigger has shown its tutorial.
    public bool WasTriggered { get; private set; }

    public void ShowTutorial(float _delay)
    {
        if (EventManager.instance.GetEventCalled(_tutorialEvent) != null)
        {
            return;
        }

        WasTriggered = true;
        CallTutorialEvent();
        StartCoroutine(CoShowTutorial(_delay));
    }

    // Marks the tutorial as seen without showing it (two players share the screen).
    public void CallTutorialEvent()
    {
        if (_tutorialEvent != null)
        {
            EventManager.instance.CallEvent(_tutorialEvent);
        }
    }

    private IEnumerator CoShowTutorial(float _delay)
    {
        yield return new WaitForSecondsRealtime(_delay);
        UI_TutorialSlideIn.Instance.Show(_titleKey, _descriptionKey, _image);
    }
}
