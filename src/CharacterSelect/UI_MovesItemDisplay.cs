/*
 * Builds one entry in the moves list: Init localizes the title and move type, stores the hover
 * materials and links the entry under the previous one for up and down navigation.
 * GenerateInputDisplay spawns one UI_MovesItemInput per input in the move's sequence, and hover
 * swaps the background material.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Each individual moves display piece within the menu screen display. </summary>
public class UI_MovesItemDisplay : UI_BaseDisplayItem
{
    [BoxGroup("Moves Item References")]
    [SerializeField]
    private Transform               _inputIconContainer;
    [BoxGroup("Moves Item References")]
    [SerializeField]
    private UI_MovesItemInput       _inputIcon;
    [BoxGroup("Moves Item References")]
    [SerializeField]
    private TextMeshProUGUI         _textTitle;
    [BoxGroup("Moves Item References")]
    [SerializeField]
    private TextMeshProUGUI         _textType;

    private UI_MovesItemInput[]     _spawnedInputs;
    private Material                _selectedMaterial;
    private Material                _unselectedMaterial;


    /// <summary>
    /// Icons are instantiated in input order under the container; a second call allocates a new
    /// array and leaves icons from the earlier call in place.
    /// </summary>
    public void GenerateInputDisplay(Data_MovesInputIcons _inputIcons, MoveInputs[] _inputs)
    {
        _spawnedInputs = new UI_MovesItemInput[_inputs.Length];
        for (int i = 0; i < _inputs.Length; i++)
        {
            _spawnedInputs[i] = Instantiate(_inputIcon, _inputIconContainer);
            _spawnedInputs[i].ShowInput(_inputIcons, _inputs[i]);
        }
    }

    public void Init(string _title, MoveTypes _type, Sprite _backgroundSpriteSelected, Material _materialSelected, Material _materialUnselected, UI_InputSelectable _previousSelectable)
    {
        if(_inputSelectable == null)
            _inputSelectable = GetComponent<UI_InputSelectable>();

        name                                    = "MovesItem: " + _title;
        _textTitle.text                         = Localizer.instance.GetTranslatedKey(_title, FontType.OdinRounded, ref _textTitle);
        // The localization key is the move type's name in upper case after MOVE_TYPE_, so a value
        // named Air would look up MOVE_TYPE_AIR.
        _textType.text                          = Localizer.instance.GetTranslatedKey("MOVE_TYPE_" + _type.ToString().ToUpper(), FontType.KOMTXTB, ref _textType);
        _selectedMaterial                       = _materialSelected;
        _unselectedMaterial                     = _materialUnselected;
        _backgroundImage.sprite                 = _backgroundSpriteSelected;
        // Calling Init in list order builds a two way chain: this item's Up points at the previous
        // one and the previous one's Down points back here; the first item gets a null Up.
        _inputSelectable.Navigation.Up          = _previousSelectable;
        if (_previousSelectable != null)
            _previousSelectable.Navigation.Down = _inputSelectable;
    }


    public override void OnHover()
    {
        SetDisplayMaterial(true);
        ToggleUnlockGraphic(false);
    }

    public override void OnUnhover()
    {
        SetDisplayMaterial(false);
    }


    public void SetDisplayMaterial(bool _hovered)
    {
        _backgroundImage.material = (_hovered) ? _selectedMaterial : _unselectedMaterial;
    }
}
