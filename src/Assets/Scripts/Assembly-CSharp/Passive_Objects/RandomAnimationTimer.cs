/*
 * Fires an Animator trigger at random intervals: Start picks a wait within _idleTimeRange, and
 * Update adds time until that wait is reached, fires the trigger, resets the count and picks the
 * next wait.
 */
using UnityEngine;
using NaughtyAttributes;

public class RandomAnimationTimer : MonoBehaviour
{
    [SerializeField] Animator _animator;
    [SerializeField] string _triggerName;
    [SerializeField] Vector2 _idleTimeRange;

    float _randomTime;
    float _idleTimer;

    private void Update()
    {
        _idleTimer += Time.deltaTime;

        if (_idleTimer >= _randomTime)
        {
            _animator.SetTrigger(_triggerName);
            _idleTimer = 0;
            _randomTime = Random.Range(_idleTimeRange.x, _idleTimeRange.y);
        }
    }

    private void Start()
    {
        _randomTime = Random.Range(_idleTimeRange.x, _idleTimeRange.y);
    }
}
