/// <summary>
/// Five dialog sub-kinds numbered 0 to 4; Count equals 5.
/// </summary>
public enum DialogSubType
{
	Narration,
	QuestStart,
	ItemCollect,
	QuestComplete,
	Misc,
	Count
}
