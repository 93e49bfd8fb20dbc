using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UI_CharacterSelectOption : MonoBehaviour
{
    [SerializeField]
    private PlayerCharacters _character;
    public PlayerCharacters Character { get { return _character; } }

    #region Variables

    [BoxGroup("Materials/Sprites")]
    [SerializeField]
    Material _unhoveredMaterial;

    [BoxGroup("References")]
    [SerializeField]
    private Image _backgroundStripe;
    [BoxGroup("References")]
    [SerializeField]
    private Image _backgroundStripeSelected;
    [BoxGroup("References")]
    [SerializeField]
    private Image _nameTag;
    [BoxGroup("References")]
    [SerializeField]
    private Graphic[] _togglingGraphics;

    [BoxGroup("References")]
    [SerializeField]
    private Image[] _playerSelections;

    [BoxGroup("References")]
    [SerializeField]
    private Image[] _playerHovers;

    [BoxGroup("References")]
    [SerializeField]
    private LerpTool RumbleAnim;
    private bool _currentlySelected = false;

    #endregion

    #region PublicFunctions

    public void TogglePlay2Display(bool _isMultiplayer)
    {
        _playerSelections [1].enabled = _isMultiplayer;
        _playerHovers [1].enabled = _isMultiplayer;
    }

    public void OnHover(int _player)
    {
        _nameTag.enabled = true;
        _playerHovers[_player].gameObject.SetActive(true);
        for (int i = 0; i < _togglingGraphics.Length; i++)
        {
            _togglingGraphics [i].material = null;
        }
    }

    public void OnUnhover(int _player)
    {
        _playerHovers[_player].gameObject.SetActive(false);
        if (!_playerHovers[0].gameObject.activeSelf && !_playerHovers[1].gameObject.activeSelf && !_currentlySelected)
        {
            _nameTag.enabled = false;
            for (int i = 0; i < _togglingGraphics.Length; i++)
            {
                _togglingGraphics [i].material = _unhoveredMaterial;
            }
        }
    }

    public void OnSelect(int _player)
    {
        _backgroundStripe.enabled = false;
        _backgroundStripeSelected.enabled = true;
        _playerSelections[_player].gameObject.SetActive(true);
        _playerHovers[_player].gameObject.SetActive(false);
        _currentlySelected = true;

        RumbleAnim.Begin();
    }

    public void OnDeselect(int _player)
    {
        _backgroundStripe.enabled = true;
        _backgroundStripeSelected.enabled = false;
        _playerSelections[_player].gameObject.SetActive(false);
        _playerHovers[_player].gameObject.SetActive(true);
        _currentlySelected = false;
    }

    public void ForceReset()
    {
        _backgroundStripe.enabled = true;
        _backgroundStripeSelected.enabled = false;
        for (int i = 0; i < 2; i++)
        {
            _playerSelections[i].gameObject.SetActive(false);
            _playerSelections[i].enabled = true;

            _playerHovers[i].gameObject.SetActive(false);
            _playerHovers[i].enabled = true;

            _currentlySelected = false;
        }
    }

    #endregion
}
