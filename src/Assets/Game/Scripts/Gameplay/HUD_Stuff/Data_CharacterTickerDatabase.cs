/*
 * Editor asset that keeps character ticker data in two lists, one drawn as a reorderable list and
 * one as a plain list, with inspector buttons to reload entries and switch views.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "TickerDatabase", menuName = "Assets/Dialog/TickerDatabase", order = 1)]
public class Data_CharacterTickerDatabase : ScriptableObjectReorderToggle
{
	[ReorderableList, ShowIf("_showingReorderable")]
	public List<Data_CharacterTickers> AllTickersReorder;
	[ShowIf("_showingRegular")]
	public List<Data_CharacterTickers> AllTickers;

	[Button("Reload Tickers")]
	public void ReloadTickers() {
		for (int i = 0; i < AllTickers.Count; i++) {
			AllTickers[i].LoadCharacterData();
		}
	}

	[Button("Toggle Reorderable")]
	protected void ToggleReorder() {
		// Both lists go by ref so the base-class helper can replace either list itself.
		ToggleReorderable<Data_CharacterTickers>(ref AllTickers, ref AllTickersReorder);
	}
}
