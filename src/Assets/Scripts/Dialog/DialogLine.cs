using System;
using UnityEngine;

// One line of a portrait dialog script: who speaks, the localization key of what is said, its voice-over event,
// the portrait sprites and the song to play ("null" keeps the level's music).
[Serializable]
public class DialogLine
{
    public string Character = string.Empty;
    public string Dialog = string.Empty;
    public string PortraitSong = "null";
    public string PortraitSongPath = string.Empty;
    public string VOLine = string.Empty;
    public Sprite Sprite_CharacterHead;
    public Sprite Sprite_CharacterBody;

    // Player lines show on the left portrait; a line may be spoken by two players together ("Misako & Kyoko").
    public bool IsPlayer()
    {
        string[] playerNames = { RCGConstants.MISAKO_NAME, RCGConstants.KYOKO_NAME, RCGConstants.KUNIO_NAME, RCGConstants.RIKI_NAME };
        for (int i = 0; i < playerNames.Length; i++)
        {
            if (Character.IndexOf(playerNames[i], StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }
        return false;
    }
}
