/*
 * Lists a character's moves and reactions as an asset, and when Unity enables it, fills the Moves
 * name lookup from MovesList. A button switches the inspector between a plain and a reorderable
 * view of the move list.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterDescription", menuName = "Combos/Descriptions/CharacterDescription", order = 1)]
public class CharacterDescription : ScriptableObject
{
    [BoxGroup("General")]
    public bool _IsMale = false;
    [BoxGroup("General")]
    public bool _IsFemale = false;

    [ShowIf("_showingRegular")]
    [BoxGroup("Move Descriptions")]
    public List<MoveDescription> MovesList = new List<MoveDescription>();

    [ShowIf("_showingReorderable")]
    [BoxGroup("Move Descriptions")]
    [SerializeField]
    [ReorderableList]
    private List<MoveDescription> MovesListReorder = new List<MoveDescription>();

    [BoxGroup("Reaction Descriptions")]
    public List<ReactionDescription> ReactionsList;

    // Items can be accessed directly, cuz its shared
    public Dictionary<string, MoveDescription> Moves = new Dictionary<string, MoveDescription>();


    /// <summary>
    /// ShowIf on the two list fields reads these flags by name, so renaming them breaks the toggle;
    /// protected fields without SerializeField are not saved, so each load starts in the regular
    /// view.
    /// </summary>
    protected bool _showingRegular = true;
    protected bool _showingReorderable = false;

    public void OnEnable()
    {
        foreach (MoveDescription moveDesc in MovesList)
        {
            // just in case, keep going if 1 is null
            if (moveDesc == null)
                continue;

            // The ContainsKey guard keeps the first move for a repeated MoveName instead of
            // letting Add throw; null entries were already skipped above.
            if (!Moves.ContainsKey(moveDesc.MoveName))
            {
                Moves.Add(moveDesc.MoveName, moveDesc);
            }
        }
    }

    [Button("Toggle Reorder")]
    protected void ToggleReorderable()
    {
        if (_showingRegular)
        {
            _showingRegular = false;
            _showingReorderable = true;

            // Both fields now refer to one list object, so edits in the reorderable view also
            // change MovesList.
            MovesListReorder = MovesList;
        }
        else
        {
            _showingRegular = true;
            _showingReorderable = false;

            MovesList = MovesListReorder;
        }
    }
}
