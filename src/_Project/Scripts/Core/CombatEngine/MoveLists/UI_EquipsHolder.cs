/*
 * Runs a horizontal carousel of item slots. Each background rect holds an item image as child 0
 * and an unlock marker as child 1. Slots 1 to _itemCount hold the items, while slot 0 and slot
 * _itemCount + 1 are set separately through SetFirstLast. MoveLeft or MoveRight records start
 * positions and sets _canMove, and Update then slides every rect by 106 units along _movementCurve
 * in unscaled time while resizing images near the edges. When a slide ends, MoveDone wraps the
 * rect that left the strip to the other end, rotates the arrays to match, re-reads the child
 * references and raises OnMoveDone.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_EquipsHolder : MonoBehaviour
{
    [NaughtyAttributes.BoxGroup("References")]
    [SerializeField] private RectTransform[] _backgroundRects;
    [NaughtyAttributes.BoxGroup("References")]
    [SerializeField] private Image _highlight;

    [NaughtyAttributes.BoxGroup("Movement Values")]
    [SerializeField] private float _moveLerpTime;
    /// <summary>
    /// Overwritten in Awake with the x positions one offset beyond the first and last rects;
    /// MoveDone wraps a rect once it reaches either of them.
    /// </summary>
    [NaughtyAttributes.BoxGroup("Movement Values")]
    [SerializeField] private Vector2 _maxLeftRight;
    [NaughtyAttributes.BoxGroup("Movement Values")]
    [SerializeField] private AnimationCurve _movementCurve;
    [SerializeField] private Vector2 _targetItemImageSize;

    /// <summary>
    /// Number of item slots between the edge slots, kept within 0 to 4 by SetItemCount; below 2 the
    /// carousel does not slide.
    /// </summary>
    [SerializeField] private int _itemCount;

    private UI_InputSelectable _inputSelectable;
    /// <summary>
    /// True while a slide is running, including the first pass started by Awake; MoveLeft and
    /// MoveRight refuse to start another until MoveItemContainers clears it.
    /// </summary>
    private bool _canMove;
    /// <summary>
    /// True only on frames in the middle of a slide, and false again once MoveDone runs.
    /// </summary>
    private bool _moving;
    /// <summary>
    /// -1 slides left and 1 slides right; it is 0 until the first move, which makes the first pass
    /// zero-length.
    /// </summary>
    private int _direction;
    /// <summary>
    /// Unscaled seconds elapsed in the current slide, capped at _moveLerpTime.
    /// </summary>
    private float _moveLerpEval;
    private Vector2[] _startBackgroundPositions;
    /// <summary>
    /// x is the starting position of slot 1, and images at or left of it shrink; y is the position
    /// of the second-to-last rect.
    /// </summary>
    private Vector2 _showMinMax;
    /// <summary>
    /// Right-hand shrink thresholds for item counts 2, 3 and 4, read at index _itemCount - 2.
    /// </summary>
    private float[] _showMaxValues;
    /// <summary>
    /// Landing spots for a wrapped rect: the first and last rect positions as taken in Awake.
    /// </summary>
    private Vector2 _maxLeftPosition;
    private Vector2 _maxRightPosition;
    private RectTransform[] _imageRects;
    private Image[] _images;
    private Graphic[] _unlockGraphics;

    /// <summary>
    /// Spacing between slots and the length of one slide; half of it, 53, is the shrink range in
    /// ScaleItemImages.
    /// </summary>
    private const float _offsetAmount = 106.0f;

    public delegate void OnMoveDoneEvent();
    public event OnMoveDoneEvent OnMoveDone;

    public UI_InputSelectable InputSelectable { get { return _inputSelectable; } }
    /// <summary>
    /// Edge images: index 0 and the slot just after the last item.
    /// </summary>
    public Image FirstScaleImage { get { return _images[0]; } }
    public Image LastScaleImage { get { return _images[_itemCount + 1]; } }
    public bool CanMove { get { return _canMove; } }
    public bool Moving { get { return _moving; } }
    public int ItemCount { get { return _itemCount; } }


    /// <summary>
    /// Fills item slots 1 to n from _sprites and their unlock markers from _showUnlocks, which must
    /// be at least as long, then sizes the images. _disableUnlocks first turns every marker off,
    /// but slots 1 to n are then set from _showUnlocks, so only the other slots stay off.
    /// </summary>
    public void SetItemImagesStart(Sprite[] _sprites, bool[] _showUnlocks, bool _disableUnlocks)
    {
        if (_disableUnlocks)
        {
            for (int i = 0; i < _unlockGraphics.Length; ++i)
            {
                _unlockGraphics[i].enabled = false;
            }
        }

        for (int i = 1; i < _sprites.Length + 1; ++i)
        {
            _images[i].sprite = _sprites[i - 1];
            _unlockGraphics[i].enabled = _showUnlocks[i - 1];
        }

        ScaleItemImages();
    }

    /// <summary>
    /// The right edge slot depends on _itemCount, so SetItemCount has to run first; with _itemCount
    /// 3, the last image is slot 4.
    /// </summary>
    public void SetFirstLast(Sprite _first, Sprite _last, bool _showUnlockFirst, bool _showUnlockLast)
    {
        _images[0].sprite = _first;
        _unlockGraphics[0].enabled = _showUnlockFirst;
        _images[_itemCount + 1].sprite = _last;
        _unlockGraphics[_itemCount + 1].enabled = _showUnlockLast;
    }

    /// <summary>
    /// Values above 4 become 4 and negatives become 0; for example, 6 gives 4.
    /// </summary>
    public void SetItemCount(int _count)
    {
        _itemCount = _count;
        _itemCount = Mathf.Clamp(_itemCount, 0, 4);
    }

    public void OnHover()
    {
        _highlight.enabled = true;
    }

    public void OnUnhover()
    {
        _highlight.enabled = false;
    }

    /// <summary>
    /// Starts a leftward slide and returns true, or returns false and changes nothing while a slide
    /// is already running.
    /// </summary>
    public bool MoveLeft()
    {
        bool _return = false;

        if (!_canMove)
        {
            _canMove = true;
            _direction = -1;
            MoveStart();

            _return = true;
        }

        return _return;
    }

    /// <summary>
    /// Same as MoveLeft, but the slide goes right.
    /// </summary>
    public bool MoveRight()
    {
        bool _return = false;

        if (!_canMove)
        {
            _canMove = true;
            _direction = 1;
            MoveStart();

            _return = true;
        }

        return _return;
    }

    /// <summary>
    /// Rebuilds the image-rect, image and unlock arrays from each background rect's child 0 and
    /// child 1 in the current array order. It must rerun whenever _backgroundRects is reordered so
    /// that the indexes still line up.
    /// </summary>
    protected void GetImageReferences()
    {
        _imageRects = new RectTransform[_backgroundRects.Length];
        _images = new Image[_imageRects.Length];
        _unlockGraphics = new Graphic[_imageRects.Length];

        for (int i = 0; i < _backgroundRects.Length; ++i)
        {
            _imageRects[i] = _backgroundRects[i].GetChild(0).GetComponent<RectTransform>();
            _images[i] = _imageRects[i].GetComponent<Image>();
            _unlockGraphics[i] = _backgroundRects[i].GetChild(1).GetComponent<Graphic>();
        }
    }

    /// <summary>
    /// A rightward slide first hides the unlock markers from _itemCount onward; then each rect's
    /// anchored position is saved as the start point of the lerp.
    /// </summary>
    protected void MoveStart()
    {
        if (_direction == 1)
        {
            for (int i = _itemCount; i < _unlockGraphics.Length; ++i)
            {
                _unlockGraphics[i].enabled = false;
            }
        }

        _startBackgroundPositions = new Vector2[_backgroundRects.Length];
        for (int i = 0; i < _backgroundRects.Length; ++i)
        {
            _startBackgroundPositions[i] = _backgroundRects[i].anchoredPosition;
        }
    }

    /// <summary>
    /// A rect that reached _maxLeftRight.x, with 0.1 of tolerance for float error, is moved to
    /// _maxRightPosition, drawn last and rotated to the array's end; one that reached
    /// _maxLeftRight.y goes to _maxLeftPosition and to the front. For example, with rects from -212
    /// to 212, a left slide puts rect 0 at -318, which meets the limit of -318, so it jumps to 212,
    /// where the old last rect was.
    /// </summary>
    protected void MoveDone()
    {
        int _last = _backgroundRects.Length - 1;

        if (_backgroundRects[0].anchoredPosition.x - 0.1f <= _maxLeftRight.x)
        {
            _backgroundRects[0].anchoredPosition = _maxRightPosition;
            _backgroundRects[0].SetAsLastSibling();
            RectTransform _temp = _backgroundRects[0];
            for (int i = 1; i < _backgroundRects.Length; ++i)
            {
                _backgroundRects[i - 1] = _backgroundRects[i];
            }
            _backgroundRects[_last] = _temp;

        }
        else if (_backgroundRects[_last].anchoredPosition.x + 0.1f >= _maxLeftRight.y)
        {
            _backgroundRects[_last].anchoredPosition = _maxLeftPosition;
            _backgroundRects[_last].SetAsFirstSibling();
            RectTransform _temp = _backgroundRects[_last];
            for (int i = _last; i > 0; --i)
            {
                _backgroundRects[i] = _backgroundRects[i - 1];
            }
            _backgroundRects[0] = _temp;
        }

        // Markers in the first three slots are hidden after every slide.
        _unlockGraphics[0].enabled = false;
        _unlockGraphics[1].enabled = false;
        _unlockGraphics[2].enabled = false;

        _moving = false;
        // The arrays were just rotated, so the child references are rebuilt before listeners run.
        GetImageReferences();

        if (OnMoveDone != null) OnMoveDone();
    }

    /// <summary>
    /// Advances the slide by unscaled time, so it runs even while the game is paused. Each rect
    /// moves from its start x toward start x + 106 * _direction, eased by _movementCurve; with
    /// _moveLerpTime 0.2 and 0.05 s frames, t runs 0.25, 0.5, 0.75 and 1. Clamping _moveLerpEval
    /// makes the equality test exact, so the final frame lands on the target and calls MoveDone.
    /// </summary>
    protected void MoveItemContainers()
    {
        _moveLerpEval += Time.unscaledDeltaTime;

        _moveLerpEval = Mathf.Min(_moveLerpEval, _moveLerpTime);
        float _t = _moveLerpEval / _moveLerpTime;
        float _eval = _movementCurve.Evaluate(_t);

        float _target = 0.0f;
        Vector2 _targetPosition = Vector2.zero;

        for (int i = 0; i < _backgroundRects.Length; ++i)
        {
            _target = _startBackgroundPositions[i].x + _offsetAmount * (float)_direction;
            _targetPosition = new Vector2(_target, _startBackgroundPositions[i].y);

            _backgroundRects[i].anchoredPosition = Vector2.Lerp(_startBackgroundPositions[i], _targetPosition, _eval);
        }

        if (_moveLerpEval == _moveLerpTime)
        {
            _moveLerpEval = 0.0f;
            _canMove = false;
            MoveDone();
        }
        else
        {
            _moving = true;
        }
    }

    /// <summary>
    /// Sizes each item image by its rect's x. Left of _showMinMax.x the size is
    /// _targetItemImageSize scaled by the curve at 1 - distance / 53, so a rect 26.5 units out uses
    /// the curve at 0.5. The same rule applies right of the threshold for the current item count,
    /// and everywhere else the image is full size.
    /// </summary>
    protected void ScaleItemImages()
    {
        float _distance = 0.0f;
        float _area = 0.0f;
        float _eval = 0.0f;

        for (int i = 0; i < _backgroundRects.Length; ++i)
        {
            if (_backgroundRects[i].anchoredPosition.x <= _showMinMax.x)
            {
                _distance = Mathf.Abs(_backgroundRects[i].anchoredPosition.x - _showMinMax.x);
                _area = 53.0f;
                _eval = 1.0f - _distance / _area;

                RectTransform _t = _imageRects[i];
                _t.sizeDelta = new Vector2(_targetItemImageSize.x * _movementCurve.Evaluate(_eval), _targetItemImageSize.y * _movementCurve.Evaluate(_eval));
                _imageRects[i] = _t;
            }
            else if (_itemCount > 1 && _backgroundRects[i].anchoredPosition.x > _showMaxValues[_itemCount - 2])
            {
                _distance = Mathf.Abs(_backgroundRects[i].anchoredPosition.x - _showMaxValues[_itemCount - 2]);
                _area = 53.0f;
                _eval = 1.0f - _distance / _area;

                RectTransform _t = _imageRects[i];
                _t.sizeDelta = _targetItemImageSize * _movementCurve.Evaluate(_eval);
                _imageRects[i] = _t;
            }
            else
            {
                _imageRects[i].sizeDelta = new Vector2(_targetItemImageSize.x, _targetItemImageSize.y);
            }
        }
    }

    /// <summary>
    /// Fewer than two items stops any slide. While a slide runs, positions and sizes update every
    /// frame; when idle with under two items, images from slot 2 on are set to zero size so only
    /// slots 0 and 1 show.
    /// </summary>
    private void Update()
    {
        if (_itemCount < 2)
        {
            _canMove = false;
        }

        if (_canMove)
        {
            MoveItemContainers();
            ScaleItemImages();
        }
        else if (_itemCount < 2)
        {
            for (int i = 2; i < _backgroundRects.Length; ++i)
            {
                _imageRects[i].sizeDelta = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// All thresholds below come from the starting layout, and the _showMaxValues reads need at
    /// least four background rects.
    /// </summary>
    private void Awake()
    {
        _inputSelectable = GetComponent<UI_InputSelectable>();

        _startBackgroundPositions = new Vector2[_backgroundRects.Length];

        GetImageReferences();

        for (int i = 0; i < _backgroundRects.Length; ++i)
        {
            _startBackgroundPositions[i] = _backgroundRects[i].anchoredPosition;
        }

        _showMinMax.x = _backgroundRects[1].anchoredPosition.x;
        _showMinMax.y = _backgroundRects[_backgroundRects.Length - 2].anchoredPosition.x;

        _showMaxValues = new float[3];
        _showMaxValues[0] = _backgroundRects[_backgroundRects.Length - 4].anchoredPosition.x;
        _showMaxValues[1] = _backgroundRects[_backgroundRects.Length - 3].anchoredPosition.x;
        _showMaxValues[2] = _showMinMax.y;

        _maxLeftRight.x = _backgroundRects[0].anchoredPosition.x - _offsetAmount;
        _maxLeftRight.y = _backgroundRects[_backgroundRects.Length - 1].anchoredPosition.x + _offsetAmount;
        _maxLeftPosition = new Vector2(_maxLeftRight.x + _offsetAmount, _backgroundRects[0].anchoredPosition.y);
        _maxRightPosition = new Vector2(_maxLeftRight.y - _offsetAmount, _backgroundRects[0].anchoredPosition.y);

        // With _itemCount at least 2, starting with _canMove true makes Update run a zero-length
        // slide first, because direction is 0. That pass sizes the images and ends in MoveDone,
        // which fires OnMoveDone once.
        _canMove = true;
    }
}
