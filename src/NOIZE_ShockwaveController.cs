/*
 * Spawns two trains of wave projectiles from the controller's position, one heading left and one
 * right. TriggerWaves, also shown as an inspector button, starts one coroutine per side. Each
 * coroutine instantiates _waves copies of the prefab, one per _timeBetweenColumns seconds, ties
 * any SortProxy on them to the avatar and sets their Rigidbody velocity.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using RalleLio;
using VALLARIA;

[ExecuteInEditMode]
public class NOIZE_ShockwaveController : MonoBehaviour
{

    [SerializeField]
    private GameObject _noizeAvatar;
    
    [BoxGroup("Shockwaves")]
    [SerializeField]
    private NOIZE_WaveProjectile _wavePrefab;

    [BoxGroup("Shockwave Spacing")]
    [SerializeField]
    private Vector3 _startLeftPosition;

    [BoxGroup("Shockwave Spacing")]
    [SerializeField]
    private Vector3 _startLeftRotation;

    [BoxGroup("Shockwave Spacing")]
    [SerializeField]
    private Vector3 _startRightPosition;

    [BoxGroup("Shockwave Spacing")]
    [SerializeField]
    private Vector3 _startRightRotation;

    [BoxGroup("Shockwave Spacing")]
    [SerializeField]
    private float _leftRightSpacing;

    [SerializeField]
    private float _timeBetweenColumns;




    [SerializeField]
    private float _speed = 5;

    [SerializeField]
    private int _waves = 6;

    [Button]
    public void TriggerWaves()
    {
        StartCoroutine(CoTriggerShockwave(_waves, false));
        StartCoroutine(CoTriggerShockwave(_waves, true));
    }

    private IEnumerator CoTriggerShockwave(int _waves, bool right)
    {
        for (int i = 0; i < _waves; i++)
        {
            if(_wavePrefab != null)
            {
                // The side's Euler rotation is combined with the controller's own rotation, but
                // the velocity below runs along world x regardless.
                Quaternion quat = Quaternion.Euler((right) ? _startRightRotation : _startLeftRotation) * transform.rotation;
                var wave = Instantiate(_wavePrefab, transform.position, quat);
                SortProxy sort = wave.GetComponentInChildren<SortProxy>();
                if(sort) sort.sortWithObj = _noizeAvatar;

                var rb = wave.GetComponent<Rigidbody>();
                if(rb)
                {
                    // For example, _speed 5 gives (5,0,0) for the right train and (-5,0,0) for the
                    // left.
                    rb.velocity = (right) ? Vector3.right * _speed : Vector3.left * _speed;
                }
            }

            // The wait runs even when the prefab is missing, so each coroutine still takes _waves
            // × _timeBetweenColumns seconds.
            yield return new WaitForSeconds(_timeBetweenColumns);
        }
    }
}
