/*
 * An item that counts toward a quest: it links to a quest and a useable item and holds an FMOD
 * event reference string. Only the row-based Init adds these links; copying from another Data_Item
 * copies just the base fields.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QuestRequirementItem", menuName = "Assets/Inventory/QuestItem", order = 1)]
public class Data_QuestItemRequirement : Data_Item {

	public Data_QuestItem AssociatedQuest;

	public Data_InventoryItem AssociatedUseable;

	[FMODUnity.EventRef]
    public string OnPickupSound;

    public override void Init(AllItemData _item)
	{
		base.Init(_item);
		AssociatedQuest = _item.AssociatedQuestD;
		AssociatedUseable = _item.AssociatedUseableD;
	}
}
