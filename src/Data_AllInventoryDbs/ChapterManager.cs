/*
 * Fast-forwards play to a later chapter by applying every skipped chapter's content at once.
 * SkipToChapter walks the chapters from the stored index up to, but not including, the target. For
 * each one it marks events as fully fired, forces quests to FullComplete and grants their reward
 * items, hands out listed items, and unlocks learned moves in each player's move inventory. Money
 * and XP from newly completed quests are totalled and paid once at the end, after the target
 * chapter's starting scene is loaded. The index is static, so it is shared by every instance and
 * only moves forward.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using VALLARIA;

public class ChapterManager : Singleton<ChapterManager>
{
    public Data_ChapterDatabase ChapterDatabase;
    public PlayerGlobalInventory GlobalInventory;

    /// <summary>
    /// Index of the first chapter whose content has not yet been applied; the loop starts here, so
    /// earlier chapters are never replayed.
    /// </summary>
    private static int currentChapterIndex = 0;

    public void SkipToChapter(int chapterIndex)
    {
        if (ChapterDatabase != null)
        {
            if (0 <= chapterIndex && chapterIndex < ChapterDatabase.chapters.Length)
            {
                // Equal or lower targets are rejected: with current 2 and target 2, an error is
                // logged and nothing changes.
                if (chapterIndex > currentChapterIndex)
                {
                    // Close debug menu, if it's open
                    UI_DebugMenu_Manager.Instance.CloseMenu();

                    float totalMoney = 0;
                    int totalXP = 0;

                    // The target chapter itself is excluded. Skipping from 0 to 3 applies chapters
                    // 0, 1 and 2, then loads chapter 3's starting scene.
                    for (int i = currentChapterIndex; i < chapterIndex; ++i)
                    {
                        ChapterData chapterData = ChapterDatabase.chapters[i];
                        Debug.Log("Adding data from " + chapterData.name);

                        for (int j = 0; j < chapterData.events.Length; ++j)
                        {
                            RCG_Event rcgEvent = EventManager.instance.AddEventDirect(chapterData.events[j]);
                            // Setting TimesFired to MaxFires makes the event count as complete for
                            // checks that compare fires against MaxFires.
                            rcgEvent.TimesFired = rcgEvent.MaxFires;
                            Debug.Log("Adding event " + chapterData.events[j].EventName);
                        }

                        for (int j = 0; j < chapterData.quests.Length; ++j)
                        {
                            Data_QuestItem questItem = chapterData.quests[j];
                            if (questItem != null)
                            {
                                // Works on the quest instance held by the quest manager, adding
                                // one first if none exists, so the state change lands on that
                                // instance and not on the chapter asset.
                                Data_QuestItem existingQuestItem = QuestManager.instance.GetQuestActual(questItem);
                                if(existingQuestItem == null) {

                                    existingQuestItem = QuestManager.instance.AddQuestToInventoryDirect(questItem);
                                    Debug.Log("Added quest " + questItem.ItemName + " as clone " + existingQuestItem.ItemName);
                                }
                                else {
                                    Debug.Log("Quest found: " + questItem.ItemName);
                                }

                                // Quests already at FullComplete are skipped, so their reward
                                // item, money and XP are not granted a second time.
                                if (existingQuestItem && existingQuestItem.QuestState != QuestStates.FullComplete)
                                {
                                    Debug.Log("Setting " + existingQuestItem.name + " to full complete.");
                                    existingQuestItem.QuestState = QuestStates.FullComplete;

                                    if (existingQuestItem.RewardItem != null)
                                    {
                                        PlayerGlobalInventory.instance.ReceiveItemAll(existingQuestItem.RewardItem);
                                    }

                                    // Rewards are accumulated here instead of paid per quest; the
                                    // totals are paid once after the scene load.
                                    totalMoney += existingQuestItem.MoneyReward;
                                    totalXP += existingQuestItem.XPReward;
                                }
                            }
                        }

                        for (int j = 0; j < chapterData.equipItems.Length; ++j)
                        {
                            Data_EquipItem equipItem = chapterData.equipItems[j];
                            PlayerGlobalInventory.instance.ReceiveItemAll(equipItem);
                        }

                        for (int j = 0; j < chapterData.inventoryItems.Length; ++j)
                        {
                            Data_InventoryItem inventoryItem = chapterData.inventoryItems[j];
                            PlayerGlobalInventory.instance.ReceiveItemAll(inventoryItem);
                        }

                        //Learned Moves
                        for (int playerNo = 0; playerNo < PlayerGlobalInventory.instance.PlayerInventories.Length; playerNo++) {

                            PlayerFullInventory pFull = PlayerGlobalInventory.instance.PlayerInventories[playerNo];
                            PlayerInventory pInventory = pFull.MoveInventory;
                            if(pInventory != null) {
                                foreach (Data_MovesItem move in chapterData.learnedMoves) {
                                    // Moves are matched by ItemName against entries already in the
                                    // player's move inventory, skipping null entries. A move the
                                    // player lacks is not added.
                                    Data_MovesItem existingMove = pInventory.Items.Find(o => o && o.ItemName == move.ItemName) as Data_MovesItem;
                                    if (existingMove != null) {
                                        existingMove.AcquireMove();
                                    }
                                }
                            }
                        }
                    }

                    // The scene only changes when the target chapter names a starting scene;
                    // rewards and the index update still happen without one.
                    if (!string.IsNullOrEmpty(ChapterDatabase.chapters[chapterIndex].startingScene))
                    {
                        string startingScene = ChapterDatabase.chapters[chapterIndex].startingScene;
                        SceneLoader.instance.SetActiveRCGScene(startingScene);

                        MapData data = MapDataManager.Instance.GetMapData(startingScene);
                        // The scene is recorded as seen only when map data exists for it.
                        if(data != null) {
                            PlayerGlobalInventory.instance.AddSeenScene(data.SceneName);
                        }

                        SceneLoader.instance.LoadActiveScene(-1, false);
                    }
                    PlayerGlobalInventory.instance.ReceiveMoniesAll(QuestSuperTypes.Critical, totalMoney);

                    VALLARIA.PlayerAttributes.Instance.GainXPAll(totalXP);
                    // Updated last, so the next skip starts from this chapter.
                    currentChapterIndex = chapterIndex;
                }
                else
                {
                    Debug.LogError("Cannot skip to previous chapters.");
                }
            }
            else
            {
                // An out-of-range index throws, unlike the other failure branches, which only log.
                throw new ArgumentOutOfRangeException("chapterIndex");
            }
        }
        else
        {
            Debug.LogError("No Chapter Database found.", this);
        }
    }

    public int GetCurrentChapterFromData()
    {
        return 0;
    }
}
