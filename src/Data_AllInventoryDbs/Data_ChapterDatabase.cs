using UnityEngine;

using VALLARIA;

[CreateAssetMenu(fileName = "ChapterDatabase", menuName = "Assets/Quests/ChapterDatabase", order = 1)]
public class Data_ChapterDatabase : ScriptableObject
{
	public ChapterData[] chapters = new ChapterData[6] {
		new ChapterData(){
			name = "Chapter 1"
		},
		new ChapterData(){
			name = "Chapter 2"
		},
		new ChapterData(){
			name = "Chapter 3"
		},
		new ChapterData(){
			name = "Chapter 4"
		},
		new ChapterData(){
			name = "Chapter 5"
		},
        new ChapterData(){
            name = "Chapter 6"
        }};

	// Events that need to be repeated if you complete all chapters
	public GamePlusData gamePlusData = new GamePlusData();
}
[System.Serializable]
public class ChapterData
{
    public string name;
	public int totalXP;
	public float totalMoney;
    public string startingScene;
    public string[] scenes; // This defines which scenes can be visited (and therefore taxi-ed to) during this chapter
    public RCG_Event[] events;
    public Data_QuestItem[] quests;
    public Data_EquipItem[] equipItems;
	public Data_InventoryItem[] inventoryItems;
    public Data_MovesItem[] learnedMoves;
}

[System.Serializable]
public class GamePlusData
{
	public RCG_Event gamePlusEvent;
}
