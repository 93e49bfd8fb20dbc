/*
 * Full-screen fades and a loading overlay that persist across scene loads. FadeToColor records the
 * start colours and a black or white target that keeps only the requested alpha, sets the
 * transition camera background and raises OnFadeStart. Update then blends the working image,
 * loading text and icon along _fadeCurve using unscaled time until the timer reaches the fade
 * duration, and calls FadeComplete. FadeComplete raises OnFadeInComplete for a transparent target,
 * disabling the camera, or OnFadeOutComplete otherwise, enabling it. The button methods show,
 * clear or force the overlay without animating.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using NaughtyAttributes;
using DG.Tweening;

public class UI_SceneTransitioner : MonoBehaviour, IAssetable {
    
    /// <summary>
    /// Copied from _fadeImage at the start of each Update, so it can trail a fade that starts or
    /// ends between frames.
    /// </summary>
    public bool Fading = false;

    [SerializeField, BoxGroup("References")] private UnityEngine.UI.Image _backgroundImage;
    [SerializeField, BoxGroup("References")] private UnityEngine.UI.Image _flashbackImage;
    [SerializeField, BoxGroup("References")] private TMPro.TextMeshProUGUI _loadingText;
    [SerializeField, BoxGroup("References")] private UnityEngine.UI.Image _loadingIcon;
    [SerializeField, BoxGroup("References")] private TMPro.TextMeshProUGUI _displayText;
    [SerializeField, BoxGroup("References")] private Camera _transitionCamera;
    [SerializeField, BoxGroup("Values")] private float _fadeTime;
    private float _fadeTime_ToUse;
    [SerializeField, BoxGroup("Values")] private AnimationCurve _fadeCurve;
    

    bool _flashback;
    bool _fadeImage;
    bool _fadingOut;
    bool _includeDisplayText;

    float _fadeTimer;

    /// <summary>
    /// Transparent white, so fading the flashback image from it changes only alpha.
    /// </summary>
    Color ColorClearWhite = new Color(1f, 1f, 1f, 0f);
    Color _targetColor = Color.white;
    Color _backgroundStartColor = Color.white;
    Color _loadingStartColor = Color.white;

    public delegate void FadeCompleteEvent ();
    public event FadeCompleteEvent OnFadeStart;
    public event FadeCompleteEvent OnFadeOutComplete;
    public event FadeCompleteEvent OnFadeInComplete;

    public bool FadingOut { get { return _fadingOut; } }

    [Button ("Show Loading Screen")]
    public void ShowLoadingScreen () {
        // The flashback image is shown only if the last fade was a flashback.
        if (_flashback) _flashbackImage.color = Color.white;
        _backgroundImage.color = Color.black;
        _loadingText.color = Color.white;
        
        _loadingIcon.color = Color.white;
        _displayText.color = Color.white;
    }

    [Button ("Clear Loading Screen")]
    public void ClearLoadingScreen () {
        _flashbackImage.color = ColorClearWhite;
        _backgroundImage.color = Color.clear;
        _loadingText.color = Color.clear;
        _loadingIcon.color = Color.clear;
        _displayText.color = Color.clear;
    }

    [Button ("Force Fade To Black")]
    public void FadeToColorForcedBlack () {
        FadeToColor(Color.black, -1, false);
    }

    /// <summary>
    /// Jumps to the end of a fade by evaluating the curve at 1; with a curve ending at 1 the
    /// background, text and icon land on black.
    /// </summary>
    public void ForceToBlack (){
        _flashbackImage.color = ColorClearWhite;
        _backgroundImage.color = Color.Lerp (_backgroundStartColor, Color.black, _fadeCurve.Evaluate (1));
        _loadingText.color = Color.Lerp (_loadingStartColor, Color.black, _fadeCurve.Evaluate (1));
        _loadingIcon.color = Color.Lerp(_loadingStartColor, Color.black, _fadeCurve.Evaluate(1));
        if (_includeDisplayText) _displayText.color = _loadingText.color;
    }

    public void ToggleLoadingIcon (bool _enabled) {
        _loadingIcon.gameObject.SetActive (_enabled);
    }

    public void IncludeDisplayText () {
        _includeDisplayText = true;
    }

    public void RemoveDisplayText () {
        _includeDisplayText = false;
        _displayText.color = Color.clear;
    }

    public void FadeToColor (Color _color, float overrideFadeTime = -1, bool flashback = false) {
        // Flashback state is kept only when a flashback image exists, which Update also checks
        // before using that image.
        _flashback = (flashback && _flashbackImage);
        UnityEngine.UI.Image _workImage = flashback ? _flashbackImage : _backgroundImage;


        if (!_flashback && _flashbackImage){
            _flashbackImage.color = ColorClearWhite;
        }

        _fadeTime_ToUse = _fadeTime;

        // Only positive overrides count; the default -1, or 0, keep the inspector _fadeTime.
        if (overrideFadeTime > 0)
        {
            _fadeTime_ToUse = overrideFadeTime;
        }

        // Only alpha survives from the requested colour: FadeToColor(Color.red) without flashback
        // targets (0,0,0,1), with flashback (1,1,1,1).
        if (flashback) {
            _color = new Color (1, 1, 1, _color.a);
            _backgroundStartColor = _workImage.color; 
            _loadingStartColor = _loadingText.color;
        } else {
            _color = new Color (0, 0, 0, _color.a);
            _backgroundStartColor = _workImage.color;
            _loadingStartColor = _loadingText.color;
        }

        _targetColor = _color;

        _fadeImage = true;

        _transitionCamera.backgroundColor = _color;
        // A transparent target disables the camera at once; an opaque target enables it only when
        // the fade completes.
        if (_color.a == 0) _transitionCamera.enabled = false;

        if (OnFadeStart != null) OnFadeStart();   

    }

    /// <summary>
    /// Resets the timer so the next FadeToColor starts from zero.
    /// </summary>
    void FadeComplete (Color _color) {
        _fadeImage = false;
        _fadeTimer = 0;
        
        if (_color.a == 0){
            _transitionCamera.enabled = false;
            if (OnFadeInComplete != null) OnFadeInComplete();
        } else {
            _transitionCamera.enabled = true;
            if (OnFadeOutComplete != null)  OnFadeOutComplete();
        }
    }

    void Update () {
        Fading = _fadeImage;
        UnityEngine.UI.Image _workImage = (_flashback && _flashbackImage) ? _flashbackImage : _backgroundImage;

        if (!_workImage) return;


        // True while the target is transparent or the image is fully opaque, but forced false once
        // the image is fully transparent.
        _fadingOut = (_targetColor.a == 0) || (_workImage.color.a == 1);
        if (_workImage.color.a == 0) _fadingOut = false;

        if (_fadeImage) {
            // Unscaled time keeps fades running while the game is paused; clamping makes the ratio
            // reach exactly 1, e.g. a 0.5 s fade at 0.2 s frames gives 0.4, 0.8, then 1.0 and
            // completes on the third frame.
            _fadeTimer = Mathf.Min (_fadeTimer + Time.unscaledDeltaTime, _fadeTime_ToUse);
            float _timePercent = _fadeTimer / _fadeTime_ToUse;

            _workImage.color = Color.Lerp (_backgroundStartColor, _targetColor, _fadeCurve.Evaluate (_timePercent));

            if (!_flashback) {
                // Non-flashback targets are (0,0,0,a), so Color.clear means a fade-in and the text
                // and icon fade out; any opaque target fades them to white.
                Color _color = _targetColor == Color.clear ? Color.clear : Color.white;
                _loadingText.color = Color.Lerp (_loadingStartColor, _color, _fadeCurve.Evaluate (_timePercent));
                _loadingIcon.color = Color.Lerp(_loadingStartColor, _color, _fadeCurve.Evaluate(_timePercent));
            } else {
                // During a flashback the plain overlay is cleared every frame so only the
                // flashback image shows.
                _backgroundImage.color = Color.clear;
                _loadingText.color = Color.clear;
                _loadingIcon.color = Color.clear;
            }

            // Display text follows the loading text's colour only after IncludeDisplayText.
            if (_includeDisplayText) _displayText.color = _loadingText.color;

            if (_timePercent >= 1) {
                FadeComplete (_targetColor);
            }

        }

    }

    void Start () {
        // When unassigned, the flashback image is looked up on a child named
        // FlashbackTransitioner.
        if (_flashbackImage == null)
        {
            _flashbackImage = transform.Find("FlashbackTransitioner").GetComponent<UnityEngine.UI.Image>();
        }

        _flashbackImage.color = ColorClearWhite;
        _backgroundImage.color = Color.clear;
        _loadingText.color = Color.clear;
        _loadingIcon.color = Color.clear;
        _displayText.color = Color.clear;

        // Kept alive across scene loads so a fade started before a load can finish after it.
        DontDestroyOnLoad (this.gameObject);
    }
}
