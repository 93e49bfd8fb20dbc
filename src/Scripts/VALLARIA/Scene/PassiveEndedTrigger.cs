/*
 * Fires a UnityEvent once after the watched passive dialog script has been seen playing and the
 * dialog system has then stayed idle for more than _frameFinishCount consecutive frames. Nothing
 * is counted while the game is in the Tutorial state.
 */
using UnityEngine;
using UnityEngine.Events;

public class PassiveEndedTrigger : MonoBehaviour
{
    [SerializeField] private Data_PassiveDialogScript _scriptToWatch;
    [SerializeField] private UnityEvent _triggerOnPassiveEnd;

    private UI_DialogSystem _dialogSystem;

    private int _framesNotPlaying;
    private bool _wasPlayingSameScript;
    private bool _triggered;

    private int _frameFinishCount = 2;

    private void Update()
    {
        // Fetched lazily in case Awake ran before the dialog system existed; the frame that finds
        // it does nothing else.
        if (_dialogSystem == null)
        {
            _dialogSystem = UI_DialogSystem.instance;
            return;
        }

        if (GameState.CurrentState == GameStates.Tutorial)
        {
            return;
        }

        if (!_triggered)
        {
            if (_dialogSystem.Playing)
            {
                // Any playing dialog resets the idle count, even a different script, so the event
                // waits until all dialog stops.
                _framesNotPlaying = 0;

                if (_dialogSystem.GetCurrentPassiveDialogName() == _scriptToWatch.ScriptName)
                {
                    _wasPlayingSameScript = true;
                }
            }
            else if (_wasPlayingSameScript)
            {
                _framesNotPlaying++;

                // With a count of 2 the event fires on the third consecutive idle frame.
                // _triggered then blocks it for good.
                if (_framesNotPlaying > _frameFinishCount)
                {
                    _triggered = true;
                    Debug.Log("Passive Dialogue Ended");
                    _triggerOnPassiveEnd.Invoke();
                }
            }
        }
    }

    private void Awake()
    {
        _dialogSystem = UI_DialogSystem.instance;
        _triggered = false;
    }
}
