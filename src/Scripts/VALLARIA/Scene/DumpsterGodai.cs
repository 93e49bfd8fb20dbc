/*
 * Drives a dumpster character that pops up near players. Once a player list is available, Update
 * finds the nearest player each frame. The first time that player comes within
 * _minDistanceToEmerge, with no dialog playing and no active screen lock, it calls Emerge, which
 * runs the emerge animation, marks the character emerged after _emergeAnimationTime and then plays
 * a portrait dialog. While emerged, it turns toward the nearest player and scales animator speed
 * by distance, and it hides once that player is at least _maxDistanceToHide away. Update emerges
 * it at most once, because _seen is only ever set to true.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using NaughtyAttributes;

public class DumpsterGodai : MonoBehaviour
{
    [SerializeField] private Animator _animator = default;
    [SerializeField] private Transform _godaiPosition = default;
    [SerializeField] private GameObject _godaiCollision = default;
    [SerializeField] private GameObject _godaiGameObjectTurnOnWhenCollisionOff = default;
    [SerializeField] private PortraitSceneTrigger _portraitSceneTrigger = default;
    [SerializeField] private Quest_GivePlayerQuest _playerGivePlayerQuest = default;
    [SerializeField] private float _minDistanceToEmerge = default;
    [SerializeField] private float _maxDistanceToHide = default;
    [SerializeField] private AnimationCurve _animationSpeedCurve = default;
    [SerializeField] private float _emergeAnimationTime = default;
    [SerializeField, FMODUnity.EventRef] private string _openSoundClip = default;
    [SerializeField, FMODUnity.EventRef] private string _closeSoundClip = default;
    [SerializeField] private bool _checkActiveScreenlock;
    [ShowIf(nameof(_checkActiveScreenlock))]
    [SerializeField] private ScreenLock _screenlock;

    /// <summary>
    /// Built by GetPlayerTransforms from the non-null players, and rebuilt whenever an entry has
    /// been destroyed.
    /// </summary>
    private List<Transform> _playerTransforms = default;
    /// <summary>
    /// The trigger becomes "EmergeRight" or "EmergeLeft" from the facing Update last stored.
    /// Collision is switched on and the alternate object off, the reverse of the hidden state set
    /// in OnEnable.
    /// </summary>
    [Button(null)] public void Emerge()
    {
        _animator.SetTrigger("Emerge" + (_facingRight ? "Right" : "Left"));
        _godaiCollision.SetActive(true);
        _godaiGameObjectTurnOnWhenCollisionOff.SetActive(false);

        if(_openSoundClip != string.Empty)
        {
            RCGAudio.instance.PlayOneShot(_openSoundClip);
        }

        StartCoroutine(CoSetEmerged());
    }

    protected IEnumerator CoGetPlayers()
    {
        // Polls every 0.1 seconds until the manager exists and holds at least one player, then
        // fills the transform list.
        while (PlayerManager.Instance == null || PlayerManager.Instance.Players == null || PlayerManager.Instance.Players.Length == 0)
        {
            yield return new WaitForSeconds(0.1f);
        }
        GetPlayerTransforms(PlayerManager.Instance.Players);
    }

    protected IEnumerator CoSetEmerged()
    {
        // _emerged stays false for the whole emerge animation, so Update keeps animator speed at 1
        // and skips facing and hiding until it ends. The dialog starts 0.25 seconds after that.
        yield return new WaitForSeconds(_emergeAnimationTime);
        _emerged = true;
        yield return new WaitForSeconds(0.25f);
        _portraitSceneTrigger.PlayDialog();
    }

    protected void GetPlayerTransforms(VALLARIA.Player[] _players)
    {
        // Replaces the previous list rather than appending, so repeated calls never duplicate
        // transforms.
        _playerTransforms = new List<Transform>();
        for(int i = 0; i < _players.Length; i++)
        {
            if(_players[i] != null)
            {
                _playerTransforms.Add(_players[i].transform);
            }
        }
    }

    protected void OnPlayerSpawned(VALLARIA.Player[] _players)
    {
        GetPlayerTransforms(_players);
    }

    protected void OnEnable()
    {
        // Resets only the visuals to the hidden state; _emerged and _seen keep their values across
        // disable and enable.
        _godaiCollision.SetActive(false);
        _godaiGameObjectTurnOnWhenCollisionOff.SetActive(true);

        StartCoroutine(CoGetPlayers());
    }

    private bool _facingRight = false;
    private bool _emerged = false;
    private bool _seen = false;

    protected void Update()
    {
        // Nothing else runs until at least one player transform exists; the fetch is retried every
        // frame.
        if (_playerTransforms == null || _playerTransforms.Count == 0)
        {
            if (PlayerManager.Instance != null && PlayerManager.Instance.Players != null && PlayerManager.Instance.Players.Length > 0)
            {
                GetPlayerTransforms(PlayerManager.Instance.Players);
            }

            return;
        }

        if (UI_DialogSystem.instance == null) return;

        float closestDistance = 99999f;
        int closestIndex = -1;
        for(int i = 0; i < _playerTransforms.Count; i++)
        {
            // A destroyed player compares equal to null in Unity, so the list is rebuilt and the
            // rest of this frame is skipped.
            if(_playerTransforms[i] == null)
            {
                GetPlayerTransforms(PlayerManager.Instance.Players);

                return;
            }

            float distToP = Vector3.Distance(_godaiPosition.position, _playerTransforms[i].position);
            if (distToP < closestDistance)
            {
                closestDistance = distToP;
                closestIndex = i;
            }
        }

        // Example: nearest player at x 5 and the character at x 3 gives right. If the object is
        // mirrored with localScale.x of -1, this becomes left.
        bool bFaceRight = _playerTransforms[closestIndex].position.x >= _godaiPosition.position.x;
        if(transform.localScale.x == -1)
        {
            bFaceRight = !bFaceRight;
        }

        if (_emerged)
        {
            // Normalized time is kept so a facing switch continues the clip at the same point
            // instead of restarting it.
            float oldAnimatorTime = _animator.CurrentNormalizeTime(0);
            if (_facingRight != bFaceRight)
            {
                _animator.ResetTrigger("FaceRight");
                _animator.ResetTrigger("FaceLeft");
                _animator.SetTrigger("Face" + (bFaceRight ? "Right" : "Left"));
                _animator.ForceStateNormalizedTime(oldAnimatorTime);
            }

            // Re-fires the facing trigger whenever the current idle state shows the opposite side,
            // even if _facingRight already matched, so a lost trigger gets corrected.
            bool bStupidFaceCheck = false;
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("DumpsterGodai_Idle_FaceRight") && !bFaceRight)
            {
                bStupidFaceCheck = true;
            }
            else if (_animator.GetCurrentAnimatorStateInfo(0).IsName("DumpsterGodai_Idle_FaceLeft") && bFaceRight)
            {
                bStupidFaceCheck = true;
            }

            if (bStupidFaceCheck)
            {
                _animator.ResetTrigger("FaceRight");
                _animator.ResetTrigger("FaceLeft");
                _animator.SetTrigger("Face" + (bFaceRight ? "Right" : "Left"));
                _animator.ForceStateNormalizedTime(oldAnimatorTime);
            }

            // The curve is sampled at distance divided by the hide distance. Example: nearest
            // player 3 away with a hide distance of 6 samples it at 0.5. It reaches 1 at the hide
            // threshold.
            _animator.speed = _animationSpeedCurve.Evaluate(closestDistance / _maxDistanceToHide);
        }
        else
        {
            _animator.speed = 1;
        }

        _facingRight = bFaceRight;

        // The stored flag holds last frame's Playing value, so emerging needs dialog to be idle
        // both this frame and the previous one.
        if(!_emerged && !_seen && closestDistance <= _minDistanceToEmerge && !UI_DialogSystem.instance.Playing && !_previousFrameDialogNotPlaying)
        {
            bool safeToEmerge = true;

            if(_checkActiveScreenlock)
            {
                if(_screenlock.IsCameraLocked())
                {
                    safeToEmerge = false;
                }
            }

            if(safeToEmerge)
            {
                _seen = true;
                Emerge();
            }
        }
        // Stores this frame's Playing value for the check above on the next frame.
        _previousFrameDialogNotPlaying = UI_DialogSystem.instance.Playing;

        // Hiding uses the separate, larger-or-equal threshold, so a player between the two
        // distances neither emerges nor hides the character.
        if (_emerged && closestDistance >= _maxDistanceToHide)
        {
            _emerged = false;
            _animator.SetTrigger("Hide");

            if (_closeSoundClip != string.Empty)
            {
                RCGAudio.instance.PlayOneShot(_closeSoundClip);
            }

            // Restores the same hidden collision state that OnEnable sets.
            _godaiCollision.SetActive(false);
            _godaiGameObjectTurnOnWhenCollisionOff.SetActive(true);
        }
    }

    private bool _previousFrameDialogNotPlaying = true;
}
