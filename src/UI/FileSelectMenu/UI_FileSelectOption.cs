/*
 * Drives one save-slot entry on the file select screen. SetToCurrentFile reads the active save
 * from PersistentData and fills the area header through Data_FileSelect.ApplySceneInfo. It then
 * updates each character badge and writes the completion percentage, slot label and debug text.
 * OnHover and OnUnhover swap between two visual states and show or hide the debug text, which
 * GetDebugInfo fills only when debug info is switched on.
 */
using VALLARIA;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using NaughtyAttributes;

public class UI_FileSelectOption : MonoBehaviour
{
    [SerializeField]
    private Image _previewImage = null;

    [SerializeField]
    private string _fileTextKey = "LBL_FILE";

    [SerializeField]
    private string _fileTextSlot = "A";

    [SerializeField]
    private TextMeshProUGUI _fileText = null;

    [SerializeField]
    private TextMeshProUGUI _progressText = null;
    
    [SerializeField]
    private TextMeshProUGUI _mainAreaText = null;

    [SerializeField]
    private TextMeshProUGUI _subAreaText = null;

    [SerializeField]
    private UI_FileSelectCharacter[] _characterLevels = null;

    /// <summary>
    /// Scene name last read from the save, set by SetToCurrentFile.
    /// </summary>
    public string SaveScene { get; set; }

    [BoxGroup("Debug Only"), SerializeField]
    private TextMeshProUGUI _debugInfoText = null;

    [BoxGroup("Hovered Refs"), SerializeField]
    private GameObject _unhovered = null;
    [BoxGroup("Hovered Refs"), SerializeField]
    private GameObject _hovered = null;
    [BoxGroup("Hovered Refs"), SerializeField]
    private Graphic[] _hoveredGraphics = null;

    [BoxGroup("Completion Refs"), SerializeField]
    private Data_FileSelect _completionData = null;

    public void SetToCurrentFile()
    {
        int fileSlot = PersistentData.Instance.CurrentFileSlot;
        string scene = PersistentData.Instance.SaveScene;
        SaveScene = scene;
        _completionData.ApplySceneInfo(scene, ref _previewImage, ref _mainAreaText, ref _subAreaText);

        // Kunio and Riki badges stay hidden unless an EventManager exists and reports at least one
        // beaten game.
        bool hasBeatenGame = (EventManager.instance != null && EventManager.instance.GetHasBeatenGameTimes() >= 1);
        for (int i = 0; i < _characterLevels.Length; ++i)
        {
            _characterLevels[i].UpdateCharacter(hasBeatenGame);
        }

        // Completion is floored, not rounded: 0.257 shows as 25% and 0.999 as 99%. The call also
        // fills m_PercentComplete and reports the Completionist percentage as side effects.
        int comp = Mathf.FloorToInt(_completionData.GetTotalCompletionRatio() * 100.0f);
        _progressText.text = string.Format("{0} {1}% ", Localizer.instance.GetTranslatedKey("LBL_COMPLETION", FontType.KOMTITA, ref _progressText), comp);
        // The slot label is the translated key followed by a space and the slot letter, for
        // example the LBL_FILE translation plus " A".
        _fileText.text = Localizer.instance.GetTranslatedKey(_fileTextKey, FontType.KOMTITA, ref _fileText) + " " + _fileTextSlot;
        _debugInfoText.text = GetDebugInfo();
    }

    /// <summary>
    /// Button exposes this in the inspector. Hovering shows the hovered object, turns the listed
    /// graphics white and reveals the debug text.
    /// </summary>
    [Button]
    public void OnHover()
    {
        _unhovered.SetActive(false);
        _hovered.SetActive(true);
        for (int i = 0; i < _hoveredGraphics.Length; ++i)
        {
            _hoveredGraphics[i].color = Color.white;
        }

        _debugInfoText.enabled = true;
    }

    /// <summary>
    /// Reverses OnHover by dimming the listed graphics to a fixed dark gray and hiding the debug
    /// text.
    /// </summary>
    [Button]
    public void OnUnhover()
    {
        _unhovered.SetActive(true);
        _hovered.SetActive(false);
        for (int i = 0; i < _hoveredGraphics.Length; ++i)
        {
            _hoveredGraphics[i].color = new Color(0.353f, 0.353f, 0.353f);
        }

        _debugInfoText.enabled = false;
    }

    /// <summary>
    /// Returns an empty string unless an EventManager exists and UI_ScreenFileSelect.ShowDebugInfo
    /// is set. Otherwise it builds one line per category, showing the fraction as a two-decimal
    /// percent ("p2") followed by complete/max, then adds the beaten-game and New Game+ flags.
    /// Running the completion methods again here adds no duplicate keys, because each one checks
    /// Contains first.
    /// </summary>
    private string GetDebugInfo()
    {
        string debugString = string.Empty;
        if (EventManager.instance && UI_ScreenFileSelect.ShowDebugInfo)
        {
            debugString += string.Format("Total Complete: {0}\n", (_completionData.GetTotalCompletionRatio()));
            int _complete, _max;
            debugString += string.Format("Completed Quests: {0} {1}/{2}\n",
                (_completionData.GetQuestCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("Defeated Bosses:  {0} {1}/{2}\n",
                (_completionData.GetBossCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("Seen Areas:       {0} {1}/{2}\n",
                (_completionData.GetMapCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("Seen Items:       {0} {1}/{2}\n",
                (_completionData.GetUsableCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("Unlocked Moves:   {0} {1}/{2}\n",
                (_completionData.GetAttackMoveCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("Unlocked Equips:  {0} {1}/{2}\n",
                (_completionData.GetEquipCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("Busted Statues:  {0} {1}/{2}\n",
                (_completionData.GetStatueCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("Recruits Found:  {0} {1}/{2}\n",
                (_completionData.GetRecruitCompletion(out _complete, out _max)).ToString("p2"), _complete, _max);
            debugString += string.Format("HasBeatenGame:    {0}\n", (EventManager.instance.GetHasBeatenGameTimes() > 0));
            debugString += string.Format("IsNewGamePlus:    {0}\n", PersistentData.Instance.IsNewGamePlus);
        }
        return debugString;
    }
}
