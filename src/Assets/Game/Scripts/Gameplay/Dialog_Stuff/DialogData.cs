/*
 * Turns loaded per-character dialog text into runtime values. SetAllLoadedItems parses each
 * character's type and overwriter strings into DialogCharacterTypes and its hex color string into
 * a Color. GetDialogValue looks up a line set by dialog type.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;

[System.Serializable]
public class DialogData
{
    public CharacterDialogs[] Dialogs;

    public void SetAllLoadedItems() {
        for (int i = 0; i < Dialogs.Length; i++) {
            // CharacterDialogs is a class, so writing through _temp updates the entry held in
            // Dialogs.
            CharacterDialogs _temp = Dialogs[i];
            // Enum.Parse is case-sensitive and throws for a string that is not a
            // DialogCharacterTypes name, which stops the loop for the remaining characters.
            _temp.CharacterTypeE = (DialogCharacterTypes)System.Enum.Parse(typeof(DialogCharacterTypes), _temp.CharacterType);
            _temp.OverwrittersE = new DialogCharacterTypes[_temp.Overwritters.Length];
            for (int j = 0; j < _temp.Overwritters.Length; j++)
			{
                _temp.OverwrittersE[j] = (DialogCharacterTypes)System.Enum.Parse(typeof(DialogCharacterTypes), _temp.Overwritters[j]);
            }
            //parse hex string for character name color
            ColorUtility.TryParseHtmlString(_temp.CharacterNameColorString, out _temp.CharacterNameColor);
        }
    }
}

[System.Serializable]
public class CharacterDialogs
{
    public string Character;
    public string CharacterType;
    public DialogCharacterTypes CharacterTypeE;
    public string[] Overwritters;
    public DialogCharacterTypes[] OverwrittersE;
    public string CharacterNameColorString;
    public Color CharacterNameColor;
    public string[] SeePlayer;
    public string[] KillPlayer;
    public string[] Dies;
    public string[] IfInterrupted;
    public string[] JustHit;
    public string[] Weakened;
    public string[] Gloat;
    public string[] Misc;

    public string[] GetDialogValue(DialogTypes _type) {
        // Reflection reads the public field named after the enum value, so DialogTypes.Gloat
        // returns the Gloat field; each dialog type needs a field with its exact name.
        return GetType().GetField(_type.ToString()).GetValue(this) as string[];
    }
}
