/*
 * Describes one dialog character as an editor asset: its name, type, name colour, overwriter list
 * and dialog lines. The two GenerateMessage overloads pick a line, random or by index, pass it
 * through the Localizer and wrap it with the character's details in a DialogMessage.
 * LoadCharacterData, run from the inspector button, reads a JSON file and copies the entry whose
 * name matches CharacterName into the serialized fields through SetData, so messages reflect the
 * last load.
 */
using System.IO;
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName ="CharacterTicker_", menuName = "Assets/Dialog/CharacterTicker", order = 1)]
public class Data_CharacterTickers : ScriptableObject
{
    [SerializeField] private string _characterName;
    public string CharacterName {
        get {
            return _characterName;
        }
    }

    [SerializeField] private DialogCharacterTypes _characterType;
    public DialogCharacterTypes CharacterType {
        get {
            return _characterType;
        }
    }

    [SerializeField] private Color _characterNameColor = Color.black;
    public Color CharacterNameColor {
        get {
            return _characterNameColor;
        }
    }

    /// <summary>
    /// Not exposed by a property; it is copied into every generated message and replaced by SetData
    /// on load.
    /// </summary>
    [SerializeField, ReorderableList] private DialogCharacterTypes[] _overwritters;

    [SerializeField] private Dialogs _dialogs;
    public Dialogs Dialogs {
        get {
            return _dialogs;
        }
    }


    [BoxGroup("File Stuff"), SerializeField]
    private string _dialogDataPath;

    /// <summary>
    /// Holds the whole parsed file after a load, or null when the file was missing.
    /// </summary>
    [SerializeField, ReadOnly]
    private DialogData _allLoadedData;

    /// <summary>
    /// A missing or empty list yields the key "ERROR", which is still sent to the Localizer.
    /// </summary>
    public DialogMessage GenerateMessage(DialogTypes _type) {
        DialogMessage _message = new DialogMessage() {
            Narrator = _characterName,
            Character = _characterType,
            Message = Localizer.instance.GetTranslatedKey( GetMessageRandom(_type)),
            NarratorTextColor = _characterNameColor,
            Overwritters = _overwritters };
        return _message;
    }

    /// <summary>
    /// An out-of-range index yields the key "ERROR", which is still sent to the Localizer.
    /// </summary>
    public DialogMessage GenerateMessage(DialogTypes _type, int _specify) {
        DialogMessage _message = new DialogMessage()
        {
            Narrator = _characterName,
            Character = _characterType,
            Message = Localizer.instance.GetTranslatedKey( GetMessageSpecific(_type, _specify)),
            NarratorTextColor = _characterNameColor,
            Overwritters = _overwritters
        };
        return _message;
    }

    [Button("Load Character Data")]
    public void LoadCharacterData() {
        // The configured path is relative to the streaming assets folder.
        string _fullPath = Path.Combine(Application.streamingAssetsPath, _dialogDataPath);

        DialogData _data = null;
        if (File.Exists(_fullPath)) {
            string _fileData = File.ReadAllText(_fullPath);
            _data = JsonUtility.FromJson<DialogData>(_fileData);
            _data.SetAllLoadedItems();

            //set data
            for (int i = 0; i < _data.Dialogs.Length;i++) {
                CharacterDialogs _char = _data.Dialogs[i];
                // Exact string match on the name; the first match wins, and with no match the
                // asset's fields stay as they were.
                if (_char.Character.Equals(CharacterName)) {
                    SetData(_char);
                    break;
                }
            }
        }
        else {
            Debug.LogError("File * " + _fullPath + " * Does not exist");
        }//json data not exist

        //set serialized _data for debug only
        _allLoadedData = _data;
    }
    protected string GetMessageRandom(DialogTypes _type) {
        string[] _dialog = _dialogs.GetDialog(_type);
        if (_dialog == null || _dialog.Length == 0) {
            Debug.LogErrorFormat("GetMessageRandom: missing list of dialog from, type = {0}", _type);
            return "ERROR";
        }
        // The integer Random.Range excludes its upper bound, so a list of 3 gives index 0, 1 or 2.
        return _dialog[Random.Range(0, _dialog.Length)];
    }

    //specific
    protected string GetMessageSpecific(DialogTypes _type, int _specify) {
        string[] _dialog = _dialogs.GetDialog(_type);
        //if no dialog found log
        if (_dialog == null) {
            Debug.LogErrorFormat("GetMessageSpecific: missing list of dialog from, type = {0}, specify = {1}", _type, _specify);
            return "ERROR";
        }

        // This also rejects every index for an empty list, since 0 >= 0 fails the bound.
        if (_specify < 0 || _specify >= _dialog.Length) {
            Debug.LogErrorFormat("GetMessageSpecific: Invalid array size, type = {0}, specify = {1}", _type, _specify);
            return "ERROR";
        }

        return _dialogs.GetDialog(_type)[_specify];
    }

    /// <summary>
    /// Overwrites the serialized type, overwriters and colour, then hands the entry to the
    /// referenced Dialogs object to fill in its lines.
    /// </summary>
    protected void SetData(CharacterDialogs _data) {
        _characterType = _data.CharacterTypeE;
        _overwritters = _data.OverwrittersE;
        _characterNameColor = _data.CharacterNameColor;
        _dialogs.SetDialogs(_data);
    }
}
