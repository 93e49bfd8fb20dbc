/*
 * Computes save-file completion figures and the area header for the file select screen. It draws
 * on serialized references to inventory databases, game events, recruit types and a scene table.
 * ApplySceneInfo looks up the saved scene in that table to fill a preview image and two text
 * fields. Each Get*Completion method counts finished entries against a maximum and returns their
 * fraction, and as it goes it adds one key per finished entry to PersistentData.m_PercentComplete.
 * GetTotalCompletionRatio calls all eight of these methods first and only then divides by the size
 * of that shared list, so the list is filled before it is read.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using TMPro;
using UnityEngine.UI;
using VALLARIA;

[CreateAssetMenu(menuName = "Data/FileSelect")]
public class Data_FileSelect : ScriptableObject
{
    public const string LoiterSceneName = "World_6_TowerEntrance";
    public const string LoiterDoorName = "DoorLobby";

    [BoxGroup("Completion Refs"), SerializeField]
    private Data_InventoryDatabase MovesDatabase = null;
    [BoxGroup("Completion Refs"), SerializeField]
    private Data_InventoryDatabase EquipsDatabase = null;
    [BoxGroup("Completion Refs"), SerializeField]
    private Data_InventoryDatabase ItemsDatabase = null;
    [BoxGroup("Completion Refs"), SerializeField]
    private RCG_Event StatueGameEvent = null;
    [BoxGroup("Completion Refs"), SerializeField]
    private RCG_Event[] QuestGameEvents = null;
    [BoxGroup("Completion Refs"), SerializeField]
    private RCG_Event[] BossGameEvents = null;
    [BoxGroup("Completion Refs"), SerializeField]
    private List<CombatEnitityMainManager.EnemyClassType> RecruitTypes = null;
    [BoxGroup("Completion Refs"), SerializeField]
    private SceneInfo[] Scenes = null;

    private const string _newGameWorldLoc = "LBL_NEW_GAME";
    private const string _newGameAreaString = "--";

    /// <summary>
    /// One row of the scene table. AreaLoc is both the key matched case-insensitively against the
    /// saved scene name and the localization key for the area text. WorldLoc is the localization
    /// key for the world text.
    /// </summary>
    [System.Serializable]
    private class SceneInfo
    {
        public string AreaLoc = string.Empty;
        public string WorldLoc = string.Empty;
        public Sprite PreviewSprite = null;
    }

    private int completingThings = 0;

    /// <summary>
    /// Fills the UI from the first Scenes entry whose AreaLoc equals the scene name ignoring case
    /// and returns true; for example "World_6_TowerEntrance" matches "world_6_towerentrance". A
    /// null or empty name, or no match, falls through to the new-game look: the preview is hidden,
    /// the world text gets the LBL_NEW_GAME translation, the area text gets "--", and the method
    /// returns false.
    /// </summary>
    public bool ApplySceneInfo(string _sceneName, ref Image _preview, ref TextMeshProUGUI _worldText, ref TextMeshProUGUI _areaText)
    {
        if (!string.IsNullOrEmpty(_sceneName))
        {
            string areaFormat = _sceneName.ToLower();
            for (int i = 0; i < Scenes.Length; ++i)
            {
                SceneInfo info = Scenes[i];
                if (areaFormat == info.AreaLoc.ToLower())
                {
                    _preview.sprite = info.PreviewSprite;
                    // An entry with no sprite hides the image rather than showing it empty.
                    _preview.enabled = info.PreviewSprite != null;

                    _worldText.text = Localizer.instance.GetTranslatedKey(info.WorldLoc, FontType.KOMTITA, ref _worldText);
                    _areaText.text = Localizer.instance.GetTranslatedKey(info.AreaLoc, FontType.KOMTITA, ref _areaText);
                    return true;
                }
            }
        }

        _preview.enabled = false;
        _worldText.text = Localizer.instance.GetTranslatedKey(_newGameWorldLoc, FontType.KOMTITA, ref _worldText);
        _areaText.text = _newGameAreaString;
        return false;
    }

    /// <summary>
    /// A quest counts as done once its event has fired at least once, and _max is the number of
    /// configured quest events, so 3 fired out of 4 returns 0.75. Each done quest's asset name
    /// enters m_PercentComplete only once, because the Contains check stops repeat calls from
    /// adding duplicates.
    /// </summary>
    public float GetQuestCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;
        foreach (RCG_Event quest in QuestGameEvents)
        {
            if (EventManager.instance.GetEventTimesFired(quest) > 0)
            {
                Debug.Log(quest.name);
                if(!PersistentData.Instance.m_PercentComplete.Contains(quest.name))
                    PersistentData.Instance.m_PercentComplete.Add(quest.name);
                _complete++;
            }
            _max++;
        }

        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// Applies the same rule as quests to the boss events. An empty array gives 0/0 and returns 0
    /// instead of dividing.
    /// </summary>
    public float GetBossCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;
        foreach (var boss in BossGameEvents)
        {
            if (EventManager.instance.GetEventTimesFired(boss) > 0)
            {
                Debug.Log(boss);
                if (!PersistentData.Instance.m_PercentComplete.Contains(boss.name))
                    PersistentData.Instance.m_PercentComplete.Add(boss.name);
                _complete++;
            }
            _max++;
        }

        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// A scene counts as seen when the global inventory reports its lowercased AreaLoc. The key
    /// recorded in m_PercentComplete is lowercased as well.
    /// </summary>
    public float GetMapCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;
        foreach (var scene in Scenes)
        {
            if (PlayerGlobalInventory.instance.HaveYouSeenScene(scene.AreaLoc.ToLower()))
            {
                Debug.Log(scene.AreaLoc);
                if (!PersistentData.Instance.m_PercentComplete.Contains(scene.AreaLoc.ToLower()))
                    PersistentData.Instance.m_PercentComplete.Add(scene.AreaLoc.ToLower());
                _complete++;
            }
            _max++;
        }

        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// The count comes from SeenItems entries of type Usable, while the maximum is the size of
    /// ItemsDatabase. For example, 12 seen usables against 40 database items returns 0.3.
    /// </summary>
    public float GetUsableCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;

        foreach (var val in PersistentData.Instance.SeenItems)
        {
            if (val.ItemType == InventoryItemTypes.Usable)
            {
                Debug.Log(val.ItemID);
                if (!PersistentData.Instance.m_PercentComplete.Contains(val.ItemID))
                    PersistentData.Instance.m_PercentComplete.Add(val.ItemID);
                _complete++;
            }
        }

        _max = ItemsDatabase.ItemList.Count;
        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// Counts every entry of the lists that AcquiredMoves.Get returns for indices 0 to 3, whereas a
    /// name is added to m_PercentComplete only if it is not already there. _max is the
    /// MovesDatabase item count.
    /// </summary>
    public float GetAttackMoveCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;

        for (int i = 0; i < 4; ++i)
        {
            List<string> allMoves = PersistentData.Instance.AcquiredMoves.Get(i);
            for (int j = 0; j < allMoves.Count; ++j)
            {
                Debug.Log(allMoves[j]);
                if (!PersistentData.Instance.m_PercentComplete.Contains(allMoves[j]))
                    PersistentData.Instance.m_PercentComplete.Add(allMoves[j]);
                _complete++;
            }
        }

        _max = MovesDatabase.ItemList.Count;
        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// Follows the usable pattern, but filters SeenItems to the Equip type and divides by the
    /// EquipsDatabase count.
    /// </summary>
    public float GetEquipCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;

        foreach (var val in PersistentData.Instance.SeenItems)
        {
            if (val.ItemType == InventoryItemTypes.Equip)
            {
                Debug.Log(val.ItemID);
                if (!PersistentData.Instance.m_PercentComplete.Contains(val.ItemID))
                    PersistentData.Instance.m_PercentComplete.Add(val.ItemID);
                _complete++;
            }
        }

        _max = EquipsDatabase.ItemList.Count;

        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// The single statue event's fire count is the progress and its MaxFires is the maximum, so 5
    /// fires with MaxFires 10 returns 0.5. Its EventName enters m_PercentComplete only when the
    /// fire count equals MaxFires exactly, so statues add at most one key.
    /// </summary>
    public float GetStatueCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;
        RCG_Event statues = StatueGameEvent;
        int fires = EventManager.instance.GetEventTimesFired(statues);
        if (fires > 0)
            _complete = fires;
        else
            Debug.Log("Statue Event has not been fired!");

        _max = statues.MaxFires;
        if (_complete == statues.MaxFires)
        {
            if (!PersistentData.Instance.m_PercentComplete.Contains(statues.EventName))
                PersistentData.Instance.m_PercentComplete.Add(statues.EventName);
        }
        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// A recruit type counts once if any of its variants is unlocked, and the inner loop stops at
    /// the first unlocked variant, whose VariationName becomes the recorded key. Without a
    /// RecruitAndAssistManager instance nothing is counted, but _max is still the configured type
    /// count, so 0 of 6 returns 0.
    /// </summary>
    public float GetRecruitCompletion(out int _complete, out int _max)
    {
        _complete = 0;
        _max = 0;
        if (RecruitAndAssistManager.Instance)
        {
            for (int i = 0; i < RecruitTypes.Count; ++i)
            {
                CombatEnitityMainManager.EnemyClassType recruitType = RecruitTypes[i];

                RecruitAndAssistManager.SummonInfo summonInfo = RecruitAndAssistManager.Instance.GetSummonInfo(recruitType);
                var variants = summonInfo.Variants;
                for (int j = 0, cnt = variants.Length; j < cnt; ++j)
                {
                    if (PersistentData.Instance.IsRecruitUnlocked(recruitType, variants[j].VariantType))
                    {
                        Debug.Log(recruitType);
                        if (!PersistentData.Instance.m_PercentComplete.Contains(variants[j].VariationName))
                            PersistentData.Instance.m_PercentComplete.Add(variants[j].VariationName);
                        _complete++;
                        break;
                    }
                }
            }
        }
        Debug.Log(RecruitTypes.Count);
        _max = RecruitTypes.Count;
        if (_max > 0)
            return (float)_complete / (float)_max;
        return 0.0f;
    }

    /// <summary>
    /// Returns 0 before any category runs when no EventManager exists. Otherwise it runs every
    /// category so their keys are in m_PercentComplete and sums their maxima into divideBy. It then
    /// returns the list size divided by that sum, clamped to 0..1, and also reports that value as
    /// the Completionist achievement percentage.
    /// </summary>
    public float GetTotalCompletionRatio()
    {
        if (!EventManager.instance)
            return 0.0f;

        float ratio = 0.0f;

        int progressComplete = 0;
        int progressMax = 0;
        int divideBy = 0;

        ratio += GetQuestCompletion(out progressComplete, out progressMax) * 0.2f;
        divideBy += progressMax;

        ratio += GetBossCompletion(out progressComplete, out progressMax) * 0.1f;
        divideBy += progressMax;

        ratio += GetMapCompletion(out progressComplete, out progressMax) * 0.1f;
        divideBy += progressMax;

        ratio += GetUsableCompletion(out progressComplete, out progressMax) * 0.1f;
        divideBy += progressMax;

        ratio += GetAttackMoveCompletion(out progressComplete, out progressMax) * 0.2f;
        divideBy += progressMax;

        ratio += GetEquipCompletion(out progressComplete, out progressMax) * 0.1f;
        divideBy += progressMax;

        ratio += GetStatueCompletion(out progressComplete, out progressMax) * 0.1f;
        // Statues add 1 rather than MaxFires, matching the single key GetStatueCompletion records
        // for them. This also keeps divideBy at 1 or more, so the division below never divides by
        // zero.
        divideBy++;

        ratio += GetRecruitCompletion(out progressComplete, out progressMax) * 0.1f;
        divideBy += progressMax;

        // For example, 40 keys over a divideBy of 160 gives 0.25. The clamp caps the result at 1
        // when the list holds more keys than the maxima add up to.
        ratio = (float)PersistentData.Instance.m_PercentComplete.Count / (float)divideBy;
        ratio = Mathf.Clamp(ratio, 0.0f, 1.0f);
        AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.Completionist, ratio);
        return ratio;
    }
}
