/*
 * A ScriptableObject asset that holds the credits sections together with boss reward items, events
 * and FMOD event paths. Two inspector buttons parse a text asset into a list of title-and-names
 * sections. Each parse replaces the target list. A line containing the title marker starts a new
 * section, and the other lines become names under the latest section.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using NaughtyAttributes;

public class Data_Credits : ScriptableObject
{
    private const string TitleMarkup = "<Title>";

    [System.Serializable]
    public class Item
    {
        public string _titleText;
        public List<string> _namesByLine;
    }

    [BoxGroup("Rewards")]
    public Data_QuestItem BossReward;
    [BoxGroup("Rewards")]
    public Data_QuestItem BonusBossReward;

    [BoxGroup("Events")]
    public RCG_Event BonusBossEvent;
    [BoxGroup("Events")]
    public RCG_Event BossRewardEvent;
    [BoxGroup("Events")]
    public RCG_Event BonusBossRewardEvent;

    [FMODUnity.EventRef]
    public string CreditsMusicEventFMOD;
    [FMODUnity.EventRef]
    public string PhoneBuzzEventFMOD;
    [FMODUnity.EventRef]
    public string WhaaaEventFMOD;

    public List<Item> CreditsToShow;
    public List<Item> CreditsToShowIfJapanBuild;
    // Text file where each section starts with a line holding <Title>, followed by one name per line
    public TextAsset CreditsText;
    // Optional text file in the same format for the Japanese credits
    public TextAsset CreditsTextIfJapanBuild;

    public List<Item> GetCreditsToShow()
    {
        return CreditsToShow;
    }

    [NaughtyAttributes.Button("Load Regular Credits")]
    public void LoadRegularCredits()
    {
        UpdateCreditsToShow(CreditsText, ref CreditsToShow);        
    }

    [NaughtyAttributes.Button("Load Japanese Credits")]
    public void LoadJapaneseCredits()
    {
        UpdateCreditsToShow(CreditsTextIfJapanBuild, ref CreditsToShowIfJapanBuild);        
    }

    /// <summary>
    /// The list is passed by ref so that the serialized field itself is replaced. If the asset is
    /// null, the method logs an error and leaves the existing list untouched.
    /// </summary>
    private void UpdateCreditsToShow( TextAsset _creditsText, ref List<Item> _oldCredits)
    {

        if (_creditsText == null)
        {
            Debug.LogError("No CreditsText Provided");
            return;
        }

        // The method starts a fresh list instead of appending, so pressing the button again does
        // not duplicate sections.
        _oldCredits = new List<Item>();
        var reader = new StringReader(_creditsText.text);
        Item newCredits = null;

        while (true)
        {
            var line = reader.ReadLine();
            if (line == null)
            {
                break;
            }
            // The marker may sit anywhere in the line, and only the marker is stripped. For
            // example, "<Title>Art" gives the title "Art", and "Lead <Title>" gives "Lead ".
            if (line.Contains(TitleMarkup))
            {
                //This is a title, make a new credit
                newCredits = new Item();
                newCredits._titleText = line.Replace(TitleMarkup, string.Empty);
                _oldCredits.Add(newCredits);
            }
            else
            {
                //This is a name
                if (newCredits != null)
                {
                    // The names list is created lazily, so a title with no name lines after it
                    // keeps a null list.
                    if (newCredits._namesByLine == null)
                    {
                        newCredits._namesByLine = new List<string>();
                    }
                    newCredits._namesByLine.Add(line);
                }
            }
        }
        reader.Close();
    }

}
