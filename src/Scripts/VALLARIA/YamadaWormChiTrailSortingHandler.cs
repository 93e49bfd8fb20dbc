/*
 * Ties a trail renderer's draw order to a sort proxy and keeps the trail hidden briefly each time
 * the object is enabled. Awake fills any unassigned reference from the parent chain or this
 * object. OnEnable turns the renderer off and starts a coroutine that turns it back on after
 * trailDelay seconds. Update then copies the proxy's priority plus a fixed offset into the
 * renderer's sorting order every frame.
 */
using UnityEngine;
using RalleLio;
using System.Collections;

public class YamadaWormChiTrailSortingHandler : MonoBehaviour
{
    [SerializeField]
    private SortProxy _sortProxy;

    [SerializeField]
    private int _sortOffset;

    [SerializeField]
    private TrailRenderer _trailRenderer;

    [SerializeField]
    private float _trailDelay = 0.05f;

    public SortProxy sortProxy
    {
        get
        {
            return _sortProxy;
        }

        private set
        {
            _sortProxy = value;
        }
    }

    public int sortOffset
    {
        get
        {
            return _sortOffset;
        }
    }

    public TrailRenderer trailRenderer
    {
        get
        {
            return _trailRenderer;
        }

        private set
        {
            _trailRenderer = value;
        }
    }

    public float trailDelay
    {
        get
        {
            // A negative serialized delay is read as zero.
            return Mathf.Max(_trailDelay, 0f);
        }
    }

    private IEnumerator DelayTrail(float duration)
    {
        yield return new WaitForSeconds(duration);
        if (trailRenderer != null)
        {
            Debug.Log("Enabling trail.");
            trailRenderer.enabled = true;
        }
    }

    /// <summary>
    /// Runs before OnEnable, so references found here are in place when OnEnable checks the
    /// renderer.
    /// </summary>
    private void Awake()
    {
        if(!sortProxy)
        {
            sortProxy = GetComponentInParent<SortProxy>();
        }

        if(!trailRenderer)
        {
            trailRenderer = GetComponent<TrailRenderer>();
        }
    }

    private void OnEnable()
    {
        if(trailRenderer)
        {
            trailRenderer.enabled = false;
            StartCoroutine(DelayTrail(trailDelay));
        }
    }

    private void Update()
    {
        if(sortProxy && trailRenderer)
        {
            // For example, a proxy priority of 10 with an offset of -1 gives sorting order 9.
            trailRenderer.sortingOrder = sortProxy.sortPriority + sortOffset;
        }
    }
}
