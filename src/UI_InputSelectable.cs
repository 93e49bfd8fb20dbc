/*
 * Gives a UI widget four directional neighbours, configurable hover, unhover, select and deselect
 * events, and an optional scale pulse when it is selected. Awake caches the RectTransform and its
 * starting scale. If the object also has a Unity Selectable, Awake rebuilds the neighbours from
 * that Selectable's navigation, which replaces any neighbours set in the inspector. GetNextNav
 * turns a unit direction into a neighbour. Select restarts the pulse, and Update plays it in
 * unscaled time and then restores the start scale.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using NaughtyAttributes;

public class UI_InputSelectable : MonoBehaviour {

    #region internal comp.
    /// <summary>
    /// Inspector-editable set of neighbours; any of the four may be null, and OnDrawGizmos and
    /// GetNextNav tolerate that.
    /// </summary>
    [System.Serializable]
    public class SelectableNavs {
        public UI_InputSelectable Right;
        public UI_InputSelectable Left;
        public UI_InputSelectable Up;
        public UI_InputSelectable Down;

        /// <summary>
        /// Each direction is filled only when the Navigation entry is set, and it takes the
        /// UI_InputSelectable on that target object, so a target without this component leaves the
        /// direction null.
        /// </summary>
        public SelectableNavs( Navigation _nav ) {
            if ( _nav.selectOnRight != null ) {
                Right = _nav.selectOnRight.GetComponent<UI_InputSelectable>();
            }

            if ( _nav.selectOnLeft != null ) {
                Left = _nav.selectOnLeft.GetComponent<UI_InputSelectable>();
            }

            if ( _nav.selectOnUp != null ) {
                Up = _nav.selectOnUp.GetComponent<UI_InputSelectable>();
            }

            if ( _nav.selectOnDown != null ) {
                Down = _nav.selectOnDown.GetComponent<UI_InputSelectable>();
            }
        }
    }
    #endregion

    #region events
    [BoxGroup( "Events" )]
    [SerializeField]
    private UnityEvent OnHover = default( UnityEvent );
    [BoxGroup( "Events" )]
    [SerializeField]
    private UnityEvent OnUnhover = default( UnityEvent );
    [BoxGroup( "Events" )]
    [SerializeField]
    private UnityEvent OnSelect = default( UnityEvent );
    [BoxGroup( "Events" )]
    [SerializeField]
    private UnityEvent OnDeselect = default( UnityEvent );
    #endregion

    #region fields


    /// <summary>
    /// Assigned in Awake only when a Selectable exists on the same object.
    /// </summary>
    private Selectable _selectable = null;
    /// <summary>
    /// Serialized so neighbours can be set by hand, but Awake overwrites it whenever a Selectable
    /// is present.
    /// </summary>
    [SerializeField]
    protected SelectableNavs _selectableNavs;

    [SerializeField]
    private bool _hasSelectAnimation = default(bool);
    /// <summary>
    /// Length of the pulse in unscaled seconds; the curve is sampled over timer / this value, so it
    /// spans 0 to 1 during the pulse.
    /// </summary>
    [SerializeField]
    private float _selectAnimationTime = default(float);
    /// <summary>
    /// Its value multiplies _startScale, so 1 means the original size.
    /// </summary>
    [SerializeField]
    private AnimationCurve _selectAnimationCurve = default(AnimationCurve);
    /// <summary>
    /// Set by Select and cleared by Update when the timer reaches _selectAnimationTime; only acted
    /// on when _hasSelectAnimation is true.
    /// </summary>
    private bool _doSelectAnimation = default(bool);
    private float _selectAnimationTimer = default(float);
    /// <summary>
    /// Captured once in Awake; the pulse scales from it and snaps back to it.
    /// </summary>
    private Vector3 _startScale = default(Vector3);
    private RectTransform _rectTransform = default(RectTransform);
    private bool _hovering = default( bool );
    #endregion

    #region properties
    public SelectableNavs Navigation {
        get {
            return _selectableNavs;
        }
        set {
            _selectableNavs = value;
        }
    }
    public bool Hovering {
        get {
            return _hovering;
        }
        // Sets the flag without raising OnHover or OnUnhover, unlike ToggleHover.
        set {
            _hovering = value;
        }
    }

    public UnityEvent OnHoverProperty {
        get {
            return OnHover;
        }
        set {
            OnHover = value;
        }
    }

    public UnityEvent OnUnhoverProperty {
        get {
            return OnUnhover;
        }
        set {
            OnUnhover = value;
        }
    }

    public UnityEvent OnSelectProperty {
        get {
            return OnSelect;
        }
        set {
            OnSelect = value;
        }
    }

    public UnityEvent OnDeselectProperty {
        get {
            return OnDeselect;
        }
        set {
            OnDeselect = value;
        }
    }
    #endregion



    #region public funcs		
    /// <summary>
    /// Raises OnSelect, then resets the timer, so selecting again mid-pulse restarts the pulse from
    /// the beginning.
    /// </summary>
    public void Select( int _player ) {
        print( name + " was selected" );
        OnSelect.Invoke();
        this._doSelectAnimation = true;
        this._selectAnimationTimer = 0;

    }

    /// <summary>
    /// Raises OnDeselect only; a running pulse keeps playing.
    /// </summary>
    public void Deselect( int _player ) {
        print( name + " was deselected" );
        OnDeselect.Invoke();
    }

    /// <summary>
    /// Raises OnHover or OnUnhover on every call, even when the hover state is unchanged.
    /// </summary>
    public virtual void ToggleHover( int _player, bool _hover ) {
        this._hovering = _hover;

        if ( _hovering ) {
            OnHover.Invoke();
        }
        else {
            OnUnhover.Invoke();
        }
    }

    /// <summary>
    /// Uses exact vector equality, so only the four unit vectors match; (0.7, 0.7) or (2, 0) falls
    /// through and returns this. A matched direction can still return null when no neighbour is
    /// set.
    /// </summary>
    public UI_InputSelectable GetNextNav( Vector2 _dir ) {
        if ( _dir == Vector2.right ) {
            return _selectableNavs.Right;
        }

        if ( _dir == Vector2.left ) {
            return _selectableNavs.Left;
        }

        if ( _dir == Vector2.up ) {
            return _selectableNavs.Up;
        }

        if ( _dir == Vector2.down ) {
            return _selectableNavs.Down;
        }

        return this;
    }
    #endregion

    #region unity funcs
    // Update is called once per frame
    void Update() {

        if ( _hasSelectAnimation && this._doSelectAnimation ) {
            // Unscaled time keeps the pulse running while Time.timeScale is 0. Example: with a
            // time of 0.2 s and 0.1 s elapsed, the curve is sampled at 0.5.
            _selectAnimationTimer += Time.unscaledDeltaTime;

            _rectTransform.localScale = _startScale * _selectAnimationCurve.Evaluate( _selectAnimationTimer / _selectAnimationTime );
            // On the last frame the curve value is discarded and the exact start scale is
            // restored.
            if ( _selectAnimationTimer >= _selectAnimationTime ) {
                _doSelectAnimation = false;
                _rectTransform.localScale = _startScale;
            }
        }
    }

    private void Awake() {
        _rectTransform = GetComponent<RectTransform>();
        if ( GetComponent<Selectable>() != null ) {
            _selectable = GetComponent<Selectable>();
            _selectableNavs = new SelectableNavs( _selectable.navigation );
        }
        // Read after the RectTransform lookup above, so the pulse always returns to the size the
        // object had at Awake.
        _startScale = _rectTransform.localScale;
    }

    /// <summary>
    /// Draws one line to each set neighbour in the Scene view.
    /// </summary>
    private void OnDrawGizmos() {
        if ( _selectableNavs.Up != null ) {
            Gizmos.DrawLine( transform.position, _selectableNavs.Up.transform.position );
        }

        if ( _selectableNavs.Down != null ) {
            Gizmos.DrawLine( transform.position, _selectableNavs.Down.transform.position );
        }

        if ( _selectableNavs.Left != null ) {
            Gizmos.DrawLine( transform.position, _selectableNavs.Left.transform.position );
        }

        if ( _selectableNavs.Right != null ) {
            Gizmos.DrawLine( transform.position, _selectableNavs.Right.transform.position );
        }
    }
    #endregion
}
