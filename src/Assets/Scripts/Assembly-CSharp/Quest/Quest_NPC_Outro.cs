/*
 * After _outroDelayTime, plays the clip on the given layer with an optional one-shot sound. After
 * the clip's length it deactivates the object and invokes onOutroFinished. With _lockInput set,
 * player controls, enemy AI and player hittability are turned off first and restored at the end.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using FMODUnity;
using VALLARIA;

public class Quest_NPC_Outro : MonoBehaviour
{
    [SerializeField] Animator _animator;
    [SerializeField] AnimationClip _outroClip;
    [SerializeField] int _animationLayer;
    [SerializeField] bool _lockInput;

    [EventRef, SerializeField] string _outroSoundClip;
    [SerializeField] float _outroDelayTime;

    [SerializeField] UnityEvent onOutroFinished;

    public void PlayOutro()
    {
        if (_lockInput)
        {
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(false, true);
        }
        
        StartCoroutine(CoPlayOutro());
    }

    IEnumerator CoPlayOutro()
    {
        yield return new WaitForSeconds(_outroDelayTime);

        Debug.Log("Playing Outro");

        // Without both an animator and a clip the timer never starts, so the object stays active,
        // onOutroFinished is not invoked and any lock taken in PlayOutro stays in place.
        if (_animator && _outroClip)
        {
            _animator.Play(_outroClip.name, _animationLayer);

            if (_outroSoundClip != string.Empty)
            {
                RCGAudio.instance.PlayOneShot(_outroSoundClip);
            }

            // Waits one clip length, so a 2.5 s clip ends the outro 2.5 s after Play.
            StartCoroutine(OutroTimer(_outroClip.length));
        }
    }

    IEnumerator OutroTimer(float duration = 0)
    {
        yield return new WaitForSeconds(duration);

        gameObject.SetActive(false);

        if (_lockInput)
        {
        CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(true, true);
        }

        onOutroFinished.Invoke();
    }
}
