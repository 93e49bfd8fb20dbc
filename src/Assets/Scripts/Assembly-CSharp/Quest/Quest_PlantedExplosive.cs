/*
 * Reveals a set of explosive objects one by one with smoke and a plant sound, then keeps FMOD beep
 * loops running and pauses or resumes them each frame to match the game state. ShowExplosives
 * starts the reveal coroutine, which sets bPlanted only after its last step, so Update manages the
 * beeps only from then on. StopBeepSFX stops and drops every beep instance and clears bPlanted;
 * showing, hiding and destruction all call it first. OnEnable hides the explosives' sprites and
 * draws a random order of distinct values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using FMODUnity;
using FMOD.Studio;

public class Quest_PlantedExplosive : MonoBehaviour
{
    [SerializeField] GameObject[] _explosives;
    [SerializeField] float _timeBetweenPlants;
    [SerializeField, EventRef] string _plantSFX;
    [SerializeField, EventRef] string _beepSFX;

    /// <summary>
    /// Beep instances created by the reveal; StopBeepSFX replaces this with an empty list.
    /// </summary>
    [SerializeField] List<EventInstance> _beepEventInstances = new List<EventInstance>();
    [SerializeField] bool _separateExplosiveSFX;
    [SerializeField] bool _combinedExplosivesSFX;
    [SerializeField] GameObject _smokeVFX;

    [ReadOnly, SerializeField] List<int> _plantOrder = new List<int>();

    [SerializeField] RCG_Event _explosionEvent;
    UI_SceneTransitioner _transitioner;
    /// <summary>
    /// Set only when the reveal finishes and cleared by StopBeepSFX; it gates all work in Update.
    /// </summary>
    bool bPlanted = false;

    [Button()]
    public void ShowExplosives()
    {
        StopBeepSFX();
        StartCoroutine(CoShowExplosives());
    }

    [Button()]
    public void HideExplosives()
    {
        StopBeepSFX();

        for (int i = 0; i < _explosives.Length; i++)
        {
            _explosives[i].gameObject.SetActive(false);
        }
    }

    void Start()
    {
        _transitioner = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
    }

    private void Update()
    {
        if (bPlanted && _beepEventInstances != null)
        {
            // While a scene loads the beeps are left in whatever paused state they already have.
            if (Singleton<SceneLoader>.instance._isSceneLoading == true)
            {
                return;
            }

            // If any of these checks holds, every beep is paused; once none holds, paused beeps
            // resume.
            bool bPause = false;
            if (GameState.CurrentState == GameStates.Paused)
            {
                bPause = true;
            }
            if (Time.timeScale <= 0.0f)
            {
                bPause = true;
            }
            if (_transitioner != null && _transitioner.Fading == true)
            {
                bPause = true;
            }
            if (Singleton<SceneLoader>.instance._isSceneLoading == true)
            {
                bPause = true;
            }
            if (Singleton<SessionManager>.instance.IsExiting() == true)
            {
                bPause = true;
            }
            if (PlayerManager.Instance.GetNumberOfAlivePlayers() <= 0)
            {
                bPause = true;
            }

            for (int i = 0; i < _beepEventInstances.Count; i++)
            {
                bool paused = false;
                // The current state is read so setPaused is called only when it must change.
                _beepEventInstances[i].getPaused(out paused);
                if (bPause)
                {
                    if (paused == false)
                    {
                        _beepEventInstances[i].setPaused(true);
                    }
                }
                else
                {
                    if (paused)
                    {
                        _beepEventInstances[i].setPaused(false);
                    }
                }
            }
        }
    }

    public void StopBeepSFX()
    {
        if (_beepEventInstances != null)
        {
            for (int i = 0; i < _beepEventInstances.Count; i++)
            {
                _beepEventInstances[i].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
        }

        // After stopping, a new list is assigned and bPlanted cleared, so Update no longer touches
        // the old instances.
        _beepEventInstances = new List<EventInstance>();

        bPlanted = false;
    }

    void OnDestroy()
    {
        StopBeepSFX();
    }

    IEnumerator CoShowExplosives()
    {
        List<int> usedIndexes = new List<int>();

        for (int i = 0; i < _explosives.Length; i++)
        {
            int idx = i;

            _explosives[idx].gameObject.SetActive(true);

            // The smoke becomes a child placed at the explosive's origin, and each reveal adds
            // another.
            var go = Instantiate(_smokeVFX, _explosives[idx].transform);
            go.transform.localPosition = Vector3.zero;

            // The plant sound plays only while the explosion event has no recorded call.
            if (EventManager.instance.GetEventCalled(_explosionEvent) == null)
            {
                RCGAudio.instance.PlayOneShot(_plantSFX);
            }

            if (_separateExplosiveSFX)
            {
                // Separate mode starts one beep as each explosive appears.
                _beepEventInstances.Add(RCGAudio.instance.CreateEventInstance(_beepSFX));
                _beepEventInstances[i].start();
            }

            // The wait also follows the last explosive, which delays the combined or single beep.
            yield return new WaitForSeconds(_timeBetweenPlants);
        }

        // Combined mode starts one beep per explosive at the same time once all are shown.
        if (_combinedExplosivesSFX)
        {
            for (int i = 0; i < _explosives.Length; i++)
            {
                _beepEventInstances.Add(RCGAudio.instance.CreateEventInstance(_beepSFX));
                _beepEventInstances[i].start();
            }
        }

        // With neither flag set, only one beep plays for the whole group.
        if (!_separateExplosiveSFX && !_combinedExplosivesSFX)
        {
            _beepEventInstances.Add(RCGAudio.instance.CreateEventInstance(_beepSFX));
            _beepEventInstances[0].start();
        }

        bPlanted = true;
    }

    private void OnEnable()
    {
        _plantOrder = new List<int>();

        for (int i = 0; i < _explosives.Length; i++)
        {
            if (_explosives[i] != null)
            {
                SpriteRenderer spriteRenderer = _explosives[i].GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.enabled = false;
                }
            }

            // The upper bound is exclusive, and values are redrawn until unused. With 3
            // explosives, three distinct values come from 0 to 3 and one is left out. With 4 or
            // more, the result is a shuffle of 0 to N-1.
            int value = Random.Range(0, Mathf.Max(4, _explosives.Length));
            while (_plantOrder.Contains(value))
            {
                value = Random.Range(0, Mathf.Max(4, _explosives.Length));
            }
            _plantOrder.Add(value);
        }
    }
}
