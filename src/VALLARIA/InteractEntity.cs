/*
 * Drives an in-world interactable. It fades and scales an interaction symbol and a button prompt,
 * passes its configured events to EventManager when interacted with, and can interact on its own
 * after a delay. ToggleInteractSymbol only sets flags: it shows the symbol or, for auto-interact
 * entities, arms a timer with the touching player. Update turns those flags into a timer, alpha
 * and scale each frame, and calls Interact when the auto timer elapses. Interact clears
 * _canInteract. When a symbol or prompt exists, Update restores it through ResetInteract once the
 * alpha reaches zero.
 */
using UnityEngine;
using NaughtyAttributes;
using RalleLio;
using DG.Tweening;

namespace VALLARIA
{
    public class InteractEntity : MonoBehaviour, IInteractable
    {
        [SerializeField] protected int _interactPriority;
        [FMODUnity.EventRef] [SerializeField] protected string _onInteractSound;

        [SerializeField] protected bool _noInteract;
        [SerializeField] protected bool _singleInteract;

        [SerializeField] protected bool _autoInteract;
        [ShowIf("_autoInteract")] [SerializeField] protected float _autoInteractTime;

        [SerializeField] protected float _interactSymbolFadeDuration = 1.0f;
        [SerializeField] protected float _interactSymbolFadedAlpha;
        [SerializeField] protected float _interactSymbolFadedScale = 1.0f;
        /// <summary>
        /// Captured from the symbol's scale in Awake. Update multiplies it by a factor between the
        /// faded scale and 1, so the scale set in the scene is the fully shown size.
        /// </summary>
        protected Vector3 _interactSymbolDefaultScale = Vector3.one;

        [BoxGroup("Events")]
        [SerializeField] protected RCG_Event[] _onInteractEvents;

        [BoxGroup("References")]
        [SerializeField] protected SpriteComponent _interactSymbol;
        [BoxGroup("References")]
        [SerializeField] private Sprite _interactSprite;
        [BoxGroup("References")]
        [SerializeField] protected ButtonPromptText _buttonPrompt;
        [BoxGroup("References")]
        [SerializeField] protected TMPro.TextMeshPro _promptText;

        [BoxGroup("References")]
        [SerializeField] protected Transform _avatar;
        [BoxGroup("References")]
        [SerializeField] protected SpriteComponent _avatarSprite;
        [BoxGroup("References")]
        [SerializeField] protected SpriteComponent _shadowSprite;

        [SerializeField] protected bool _fadeInteractSymbol;

        [BoxGroup("Scale on Spawn")]
        [SerializeField] private bool _scaleOnSpawn;
        [BoxGroup("Scale on Spawn")]
        [SerializeField] private float _scaleTime = 0.15f;
        [BoxGroup("Scale on Spawn")]
        [SerializeField] private AnimationCurve _scaleCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

        /// <summary>
        /// Cleared by a successful Interact and restored by ResetInteract. While it is false,
        /// Interact reports failure.
        /// </summary>
        protected bool _canInteract = true;
        protected bool _showInteractSymbol;

        protected bool _autoInteracted;
        /// <summary>
        /// Player that armed auto-interact, or -1 when it is disarmed; it is passed to Interact
        /// when the auto timer elapses.
        /// </summary>
        protected int _lastPlayerTouched = -1;

        /// <summary>
        /// Counts up while the symbol should show and down otherwise, clamped to 0..fade duration.
        /// Its ratio to the duration drives both alpha and scale.
        /// </summary>
        protected float _showInteractSymbolTimer = 0.0f;
        protected float _autoInteractTimer;

        protected float _scaleTimer = 0.15f;

        public int InteractPriority {  get { return _interactPriority; } }
        public virtual bool CanInteract {  get { return _canInteract; } set { _canInteract = value; } }
        public virtual bool IsActive { get { return gameObject != null ? gameObject.activeInHierarchy : false; } }
        public bool AutoInteract { get { return _autoInteract; } }
        public float AutoInteractTime {  get { return _autoInteractTime; } set { _autoInteractTime = value; } }

        public RCG_Event[] OnInteractEvents {  get { return _onInteractEvents; } }
        public SpriteComponent interactSymbol { get {  return _interactSymbol; } }
        public TMPro.TextMeshPro promptText { get { return _promptText; } }


        /// <summary>
        /// Only sets the flag; Update then scales X and Y along _scaleCurve until the evaluated
        /// value is exactly 1.
        /// </summary>
        public virtual void ScaleOnSpawn()
        {
            _scaleOnSpawn = true;
        }

        /// <summary>
        /// No-op hook. The collider calls it when an auto-interact entity enters range, while the
        /// actual auto-interaction runs from the timer in Update.
        /// </summary>
        public virtual void AttemptAutoInteract(int _playerID)
        {

        }

        /// <summary>
        /// Assigns the sprite and records the symbol's scale before any Update rescales it. The
        /// prompt text gets the platform sprite asset and the X button key.
        /// </summary>
        protected virtual void Awake()
        {
            if (_interactSymbol != null)
            {
                _interactSymbol.sprite = _interactSprite;
                _interactSymbolDefaultScale = _interactSymbol.transform.localScale;
            }
            if (_promptText && _buttonPrompt)
            {
                _promptText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
                _promptText.text = _buttonPrompt.GetPromptKey(PromptType.X);
            }
        }

        /// <summary>
        /// Refreshes the prompt on every call. For auto-interact entities, entering range arms the
        /// Update timer and keeps the symbol hidden instead of showing it; leaving range disarms
        /// the timer and forgets the player.
        /// </summary>
        public virtual void ToggleInteractSymbol(int _player, bool _enabled)
        {
            if (_promptText && _buttonPrompt)
            {
                _promptText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
                _promptText.text = _buttonPrompt.GetPromptKey(PromptType.X);
            }

            _showInteractSymbol = _enabled;
            if (_autoInteract && _enabled)
            {
                //Attempt Auto Inteact
                _showInteractSymbol = false;
                _autoInteracted = true;
                _lastPlayerTouched = _player;
            }
            else if (_autoInteract && !_enabled)
            {
                _autoInteracted = false;
                _lastPlayerTouched = -1;
            }
        }

        /// <summary>
        /// Fails when interaction is switched off or a previous interaction has not been reset. On
        /// success it blocks further interaction and snaps the fade timer to zero, so the symbol
        /// restarts from its faded state.
        /// </summary>
        public virtual void Interact(int _player, out bool _successfulInteract)
        {
            if (_noInteract)
            {
                _successfulInteract = false;
                return;
            }

            if (_canInteract)
            {
                _canInteract = false;
                _showInteractSymbol = false;
                _showInteractSymbolTimer = 0.0f;
                _successfulInteract = true;

                // Runs after the state is cleared, so anything these events trigger already sees
                // the entity as used.
                EventManager.instance.CallEvents(_onInteractEvents);

                // Single-use entities disable this component, which also stops Update and its
                // automatic ResetInteract, and they hide the symbol and prompt.
                if (_singleInteract)
                {
                    this.enabled = false;
                    if (_interactSymbol)
                        _interactSymbol.enabled = false;
                    if (_promptText)
                        _promptText.gameObject.SetActive(false);
                }
            }
            else
            {
                _successfulInteract = false;
            }
        }

        /// <summary>
        /// Base entities refuse the combat-entity overload. For a player holding a pickup, the
        /// collider then tries the player-id overload.
        /// </summary>
        public virtual void Interact(CombatEntity combatEntity, out bool _successfulInteract)
        {
            _successfulInteract = false;
        }

        public virtual void ResetInteract()
        {
            this.enabled = true;
            _canInteract = true;
        }

        protected void SetInteractSymbolColor(Color _color)
        {
            if (_interactSymbol != null)
            {
                _interactSymbol.color = _color;
                _interactSymbol.gameObject.SetActive(_color.a != 0);
            }
        }

        /// <summary>
        /// The text is always white; only the alpha comes from the given color, and the text object
        /// is hidden at zero or below.
        /// </summary>
        protected void SetPromptTextColor(Color _color)
        {
            if (_promptText)
            {
                _promptText.color = new Color(1, 1, 1, _color.a);
                _promptText.gameObject.SetActive(_color.a <= 0 ? false : true);
            }
        }

        protected virtual void Update()
        {
            if (_interactSymbol || _promptText)
            {
                Color _testColor = Color.white;

                // Clamping before the division keeps the factor in 0..1. Example: duration 1,
                // timer 0.5, faded alpha 0 and faded scale 0.5 give alpha 0.5 and 0.75 of the
                // default scale.
                _showInteractSymbolTimer = Mathf.Clamp(_showInteractSymbolTimer, 0.0f, _interactSymbolFadeDuration);
                float _factor = _showInteractSymbolTimer / _interactSymbolFadeDuration;
                _testColor.a = Mathf.Lerp(_interactSymbolFadedAlpha, 1.0f, _factor);

                if (_interactSymbol)
                {
                    _interactSymbol.transform.localScale = _interactSymbolDefaultScale * Mathf.Lerp(_interactSymbolFadedScale, 1.0f, _factor);
                }

                // Moves toward shown only while the symbol is wanted and there is no ScreenLock or
                // it is not Running. The new value takes effect next frame.
                _showInteractSymbolTimer += _showInteractSymbol && (!ScreenLock.Instance || ScreenLock.Instance.GetState != ScreenLock.State.Running) ? Time.deltaTime : -Time.deltaTime;

                // Without fading, the alpha jumps straight to 0 or 1, while the scale still
                // follows the timer.
                if (!_fadeInteractSymbol)
                {
                    _testColor.a = _showInteractSymbol ? 1.0f : 0.0f;
                }

                SetInteractSymbolColor(_testColor);
                SetPromptTextColor(_testColor);

                // A fully hidden symbol re-enables interaction. With fading off, this happens on
                // the first frame the symbol is not shown. With fading on, it needs a faded alpha
                // of 0 or below.
                if (_testColor.a <= 0)
                {
                    ResetInteract();
                }
            }

            // Once armed, Interact is retried every frame after the delay until it succeeds. While
            // disarmed, the timer and player are reset, so each arming starts from zero.
            if (_autoInteracted)
            {
                _autoInteractTimer += Time.deltaTime;
                if (_autoInteractTimer >= _autoInteractTime)
                {
                    bool _success;
                    Interact(_lastPlayerTouched, out _success);
                    if (_success)
                        _autoInteracted = false;
                }
            }
            else
            {
                _autoInteractTimer = 0.0f;
                _lastPlayerTouched = -1;
            }

            if (_scaleOnSpawn)
            {
                _scaleTimer += Time.deltaTime;

                // The curve input is the elapsed ratio, and the default EaseInOut curve runs from
                // 0 to 1. The Z scale is left unchanged.
                float _add = Mathf.Lerp(0, 1, _scaleCurve.Evaluate(_scaleTimer / _scaleTime));
                transform.SetScaleX(_add);
                transform.SetScaleY(_add);

                if (_add == 1)
                {
                    _scaleOnSpawn = false;
                }
            }
        }
    }
}
