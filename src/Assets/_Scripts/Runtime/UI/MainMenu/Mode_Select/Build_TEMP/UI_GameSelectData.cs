/*
 * Mirrors three two-way mode-select settings as OptionType values and pushes toggles into
 * GlobalSettings. GetOptionsCurrentType reads the current value from GlobalSettings or
 * PersistentData and, for difficulty and friendly fire, caches it in the serialized field. Each
 * Toggle method flips its cached field, writes the matching value to GlobalSettings and then calls
 * OnSettingsChanged. Toggles flip the cached field rather than re-reading the source, so a read
 * should come before the first toggle; OnEnable does this for player count only.
 */
using UnityEngine;

public class UI_GameSelectData : MonoBehaviour
{
    public enum Option
    {
        NumberOfPlayers,
        GameDifficulty,
        FriendlyFire,
        None
    }

    /// <summary>
    /// Two-state value shared by every option; First is 0 and Second is 1, which lets callers use
    /// it directly as a choice index.
    /// </summary>
    public enum OptionType
    {
        First,
        Second
    }

    [SerializeField]
    OptionType _gameMode = OptionType.First;
    public OptionType GameMode { get { return _gameMode; } }
    [SerializeField]
    OptionType _gameDifficulty = OptionType.First;
    public OptionType GameDifficulty { get { return _gameDifficulty; } }
    [SerializeField]
    OptionType _friendlyFire = OptionType.First;
    public OptionType FriendlyFire { get { return _friendlyFire; } }

    public OptionType GetOptionsCurrentType(Option _option)
    {
        OptionType _optType = OptionType.First;
        switch (_option)
        {
            case Option.NumberOfPlayers:
                // Single player maps to First and multiplayer to Second; unlike the other cases,
                // this read does not update a cached field.
                _optType = (GlobalSettings.instance.SinglePlayer ? OptionType.First : OptionType.Second);
                break;
            case Option.GameDifficulty:
                // Casts the stored difficulty straight to OptionType, so a stored 0 becomes First
                // and 1 becomes Second.
                _optType = (OptionType)PersistentData.Instance.Difficulty;
                _gameDifficulty = _optType;
                break;
            case Option.FriendlyFire:
                _optType = (PersistentData.Instance.FriendlyFire ? OptionType.First : OptionType.Second);
                _friendlyFire = _optType;
                break;
        }
        return _optType;
    }

    public void ToggleNumberOfPlayers()
    {
        _gameMode = (_gameMode == OptionType.First ? OptionType.Second : OptionType.First);
        GlobalSettings.instance.SetSinglePlayer(_gameMode == OptionType.First);
        GlobalSettings.instance.OnSettingsChanged();
    }
    public void ToggleGameDifficulty()
    {
        _gameDifficulty = (_gameDifficulty == OptionType.First ? OptionType.Second : OptionType.First);
        // First maps to NORMAL and Second to HARD; this local shadows the _gameMode field without
        // changing it.
        GameDifficulties _gameMode = (_gameDifficulty == OptionType.First ? GameDifficulties.NORMAL : GameDifficulties.HARD);
        GlobalSettings.instance.SetGameDifficulty(_gameMode);
        GlobalSettings.instance.OnSettingsChanged();
    }
    public void ToggleFriendlyFire()
    {
        _friendlyFire = (_friendlyFire == OptionType.First ? OptionType.Second : OptionType.First);
        GlobalSettings.instance.SetFriendlyFire(_friendlyFire == OptionType.First);
        GlobalSettings.instance.OnSettingsChanged();
    }

    private void OnEnable()
    {
        _gameMode = GetOptionsCurrentType(Option.NumberOfPlayers);
    }
}
