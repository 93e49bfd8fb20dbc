/*
 * When the floor trigger reports the player hitting the floor, WakeUp runs unless the keys event
 * has already been called. It turns off interaction, plays the get-up animation, freezes player
 * input briefly, shows a dialog and moves the camera here. After set delays it plays a voice line
 * and forces the player out through the door. ResetPlayerInput undoes the camera move on its first
 * call and re-enables input on later calls, which _firstReset tracks. CanShowPoint is gated on an
 * event, and StopPlayerInputShowPoint only freezes input.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using NaughtyAttributes;
using VALLARIA;

public class Quest_MallEntrance_SecurityGuard : MonoBehaviour
{
    [SerializeField] Animator _animator;
    [SerializeField] Quest_MallEntrance_FloorTrigger _floorTrigger;
    [SerializeField] Door _door;
    [SerializeField] Camera_LerpToPoint _cameraLerp;
    [SerializeField] RCG_Event _keysCollectedEvent;
    [SerializeField] RCG_Event m_canShowPointEvent;
    [SerializeField] RCG_Event m_showPointEvent;

    [SerializeField] Data_CharacterTickers _ticker;
    [SerializeField, EventRef()] private string _pattinsonLine;
    [SerializeField] float _timeBeforeKick;
    [SerializeField] float _timeBeforeLine = 0.15f;

    /// <summary>
    /// True until ResetPlayerInput has run once, and decides which of its two branches runs.
    /// </summary>
    private bool _firstReset = true;

    [SerializeField]
    private UnityEvent m_onShowPoint;
    public void CanShowPoint()
	{
        // The UnityEvent fires and m_showPointEvent is recorded only after m_canShowPointEvent has
        // been recorded as called.
        if (EventManager.instance.GetEventCalled(m_canShowPointEvent))
		{
            m_onShowPoint.Invoke();
            EventManager.instance.CallEvent(m_showPointEvent);
        }
    }


    public void RemoveKeys()
    {
        _animator.SetTrigger("NoKeys");

    }

    public void WakeUp()
    {
        if (!EventManager.instance.GetEventCalled(_keysCollectedEvent))
        {
            var script = GetComponent<InteractEntity>();
            if (script)
            {
                script.CanInteract = false;
            }

            _animator.SetTrigger("GetUp");

            StartCoroutine(CoKillPlayerInput());

            // This is about a 0.5% chance, and when it is true the kick waits an extra 2 seconds.
            bool crazy = Random.value < 0.005f;

            int _randomIndex = Random.Range(0, 3);

            if (crazy)
            {
                _randomIndex = 3;
            }

            UI_DialogSystem.instance.AddDialogMessage(_ticker.CharacterName, DialogTypes.SeePlayer, 0);

            _cameraLerp.SetLerpToPosition(transform);
            _cameraLerp.LerpToPosition(true);
            StartCoroutine(CoWaitToSayLine());
            StartCoroutine(CoWaitToKickPlayer(crazy));
        }
    }
    public void StopPlayerInputShowPoint()
    {
        StartCoroutine(CoKillPlayerInput());
    }

    public void ResetPlayerInput()
    {
        // The first call sends the camera back to the first Player that FindObjectsOfType yields
        // and does not re-enable input.
        if (_firstReset)
        {
            var players = GameObject.FindObjectsOfType<Player>();
            _cameraLerp.SetLerpToPosition(players[0].transform);
            _cameraLerp.LerpToPosition(false);
        }
        else
        {
            var inputs = GameObject.FindObjectsOfType<PlayerInput>();

            _cameraLerp.ToggleBrain(true);

            for (int i = 0; i < inputs.Length; i++)
            {
                inputs[i].enabled = true;
            }
        }

        _firstReset = false;
    }

    IEnumerator CoWaitToSayLine()
    {
        // This is a realtime wait, so the line's delay ignores Time.timeScale, unlike the kick
        // delay.
        yield return new WaitForSecondsRealtime(_timeBeforeLine);
        RCGAudio.instance.PlayOneShot(_pattinsonLine);
    }

    IEnumerator CoKillPlayerInput()
    {
        float time = 0.5f;

        // Inputs are gathered once. Each is disabled and zeroed every frame for about 0.5 seconds
        // of scaled time, so anything that re-enables them in that window is overridden.
        var inputs = GameObject.FindObjectsOfType<PlayerInput>();

        while (time > 0)
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                inputs[i].enabled = false;
                inputs[i].SetInputsToZero();
                inputs[i].ResetDebugMenuInput();
            }

            yield return new WaitForEndOfFrame();

            time -= Time.deltaTime;
        }
    }

    IEnumerator CoWaitToKickPlayer(bool _rando)
    {
        yield return new WaitForSeconds(_timeBeforeKick);

        if (_rando)
        {
            yield return new WaitForSeconds(2f);
        }

        _door.ForcePlayerLeave(-1.0f, false);

        UI_DialogSystem.instance.Clear();
    }

    void Awake()
    {
        if (_floorTrigger)
        {
            _floorTrigger.OnPlayerHitFloor += WakeUp;
        }
    }
}
