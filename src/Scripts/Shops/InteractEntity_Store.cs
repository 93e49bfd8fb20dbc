/*
 * Makes a shop interactable. Interacting opens the shared store screen with this entity's store
 * data, pauses the game by zeroing the time scale and setting the paused state, and re-arms
 * interaction after a delay. Each frame the entity enables its collider and interaction only while
 * no ScreenLock instance exists, and it hides the interact symbol whenever interaction is off.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace VALLARIA
{
    public class InteractEntity_Store : InteractEntity
    {
        #region Private Variables
        [SerializeField]
        private string _storeName;

        [SerializeField]
        private Data_Store _storeToDisplay;

        [SerializeField]
        private Collider _interactCollider;

        private UI_StoreScreenV2 _storeScreen;
        #endregion

        #region Public Functions
        #endregion

        #region Public Events
        #endregion

        #region MonoBehaviour Functions
        public override void Interact(int _player, out bool _successfulInteract)
        {
            // This lazy fetch covers an Interact call that arrives before Start has cached the
            // screen.
            if(_storeScreen == null) {
                _storeScreen = UI_StoreScreenV2.Instance;
            }

            base.Interact(_player, out _successfulInteract);

            RCGAudio.instance.PlayOneShot(_onInteractSound, Vector3.zero);

            _storeScreen.StoreDisplayData = _storeToDisplay;
            _storeScreen.ShowStore(_player);
            Time.timeScale = 0;
            GameState.CurrentState = GameStates.Paused;
            // WaitForSeconds runs on scaled time, so with the time scale at 0 the reset waits
            // until time resumes.
            StartCoroutine(CoResetInteract());
        }

        private IEnumerator CoResetInteract() {
            yield return new WaitForSeconds(0.5f);
            ResetInteract();
        }

        private void Start() {
            _storeScreen = UI_StoreScreenV2.Instance;
        }

        protected override void Update() {
            base.Update();
            if(ScreenLock.Instance == null && !_interactCollider.enabled) {
                _interactCollider.enabled = true;
            }
            else if (ScreenLock.Instance != null && _interactCollider.enabled) {
                _interactCollider.enabled = false;
            }

            // This matches the collider toggle above, which ToggleInteractSymbol reads to suppress
            // the symbol.
            CanInteract = ScreenLock.Instance == null;
        }

        public override void ToggleInteractSymbol(int _player, bool _enabled) {
            if (!CanInteract) {
                _enabled = false;
            }
            base.ToggleInteractSymbol(_player, _enabled);
        }
        #endregion
    }
}
