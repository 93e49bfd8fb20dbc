/*
 * Defines the data asset for one combat move: inspector-grouped settings for blocking, hit
 * effects, special meter, moving toward a target and damage, plus the combo moves reachable from
 * it. NextMove picks the follow-up by testing each ComboMove in ComboList against the entity and
 * returning the highest-priority one that passes. ToggleReorderable, an inspector button, swaps
 * ComboList into a reorderable copy and back, and the two show flags decide which list the
 * inspector displays. Subclasses add fields for jump, throw, wall-jump and special moves.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using System.Linq;

[System.Serializable]
[CreateAssetMenu(fileName = "MoveDescription", menuName = "Combos/Descriptions/MoveDescription", order = 1)]
public class MoveDescription : ScriptableObject
{
    [BoxGroup("General")]
    [Tooltip("Is this attack unblockable?")]
    public bool Unblockable = false;
    
    [BoxGroup("General")]
    [Tooltip("This move always face the target")]
    public bool FaceTarget = false;

    [BoxGroup("General")]
    [Tooltip("When this attack is successful, the vfx to play")]
    public GameObject HitVfx = null;

    [BoxGroup("General")]
    [Tooltip("How Much Special Meter this move will cost")]
    public float SpecialCost = 0.0f;
        
    [BoxGroup("General")]
    public MoveOnHit MoveOnHit = new MoveOnHit();

    [BoxGroup("General")]
    [Tooltip("When this attack is successful, should this attacker pause their animation on the hit frame and for how long")]
    public float PauseOnHitTime = 0.2f;

    [BoxGroup("General")]
    [Tooltip("When this attack is successful, should the victim pause their animation")]
    public bool VictimShouldPause = true;

    [BoxGroup("General")]
    [Tooltip("Should this attack try to line up to the victim along the same plane")]
    public bool TrackToEnemyZ = true;

    [BoxGroup("General")]
    [Tooltip("The End of Animation in the State will be used. turn this off if you are going to check for the end of animation elsewhere such as the ToCombo")]
    public bool _UseStandardEndOfAnimation = true;

    [BoxGroup("General")]
    public bool ScreenShake = false;
    [BoxGroup("General")]
    public bool _IsKickMove = false;

    [BoxGroup("General")]
    public bool _VictimDoNotRetaliation = false;

    [BoxGroup("General")]
    public bool _IsRunAttack = false;

    [BoxGroup("Move to Target on attack")]
    public bool MoveToTargetDistance = false;
    [BoxGroup("Move to Target on attack")]
    public float MoveToTargetMaxDistanceX = 2;
    [BoxGroup("Move to Target on attack")]
    public bool MoveToTargetDistance_Z = false;
    [BoxGroup("Move to Target on attack")]
    public float MoveToTargetDistance_Z_Speed = 1;

    [BoxGroup("Move to Target on attack")]
    public bool MoveToTargetDistance_MoveOnlyOnAnimMoverOn = false;

    [BoxGroup("Move to Target on attack 2")]
    public bool GoToTargetSpecial = false;

    [BoxGroup("Move to Target on attack 2")]
    public float GoToTargetSpecial_SpeedMultiplier = 1;

    [BoxGroup("Move to Target on attack 2")]
    public bool GoToTargetSpecial_FaceTarget = false;// to know if we should flip

    [BoxGroup("Move to Target on attack 2")]
    public float GoToTargetSpecial_MaxDistance_X = -1;
    //End of Move To Target on attack 2

    [BoxGroup("Combos")]
    [ShowIf("_showingRegular")]
    public List<ComboMove> ComboList = new List<ComboMove>();

    [BoxGroup("Combos")]
    [Tooltip("List of moves that can be done from this move and how to get to that next move")]
    [ShowIf("_showingReorderable")]
    [SerializeField]
    [ReorderableList]
    protected List<ComboMove> ComboListReorder = new List<ComboMove>();

    [BoxGroup("Damage Info")]
    public DamageInfo DamageInfo;
    [BoxGroup("Damage Info")]
    public int SpecialToAdd = 10;

    protected bool _showingReorderable = false;
    protected bool _showingRegular = true;

    /// <summary>
    /// Returns the asset's Unity object name, so renaming the asset changes this value.
    /// </summary>
    public string MoveName { get { return base.name; } }

    /// <summary>
    /// Scratch list shared across NextMove calls; each call clears it first, so its contents
    /// reflect only the latest query.
    /// </summary>
    private List<ComboMove> _validComboMoves = new List<ComboMove>();
    public ComboMove NextMove(CombatEntity combatEntity)
    {
        _validComboMoves.Clear();
        foreach (var validMove in ComboList)
        {
            if (validMove.Evaluate(combatEntity))
            {
                _validComboMoves.Add(validMove);
            }
        }

        // With no match the caller gets null, meaning no follow-up move; a single match is
        // returned without sorting.
        if (_validComboMoves.Count == 0)
        {
            return null;
        }
        else if (_validComboMoves.Count == 1)
        {
            return _validComboMoves[0];
        }
        else
        {
            // OrderBy sorts ascending and is stable, so LastOrDefault yields the highest Priority
            // and, on a tie, the later entry in ComboList. Example: priorities 1, 3, 3 return the
            // second 3.
            return _validComboMoves.OrderBy(x => x.Priority).LastOrDefault();
        }
    }

    [Button("Toggle Reorder")]
    protected void ToggleReorderable()
    {
        if (_showingRegular)
        {
            // NextMove reads only ComboList, so while the reorderable view is shown, edits live in
            // ComboListReorder and take effect only after toggling back.
            ComboListReorder = new List<ComboMove>();
            _showingRegular = false;
            _showingReorderable = true;

            // go through and rename so when it is shown in reorderable I can
            // attempt to differentiate the combos based on the name of the move being combo'ed to
            for (int i = 0; i < ComboList.Count; i++)
            {
                ComboList[i].SetName();
            }

            // copy over the combo moves
            for (int i = 0; i < ComboList.Count; i++)
            {
                // Each entry is a new ComboMove filled by CopyValues, so the two lists hold
                // separate ComboMove objects.
                ComboListReorder.Add(new ComboMove());
                ComboListReorder[i].CopyValues(ComboList[i]);
            }
        }
        else
        {
            // Rebuilding ComboList from the reordered copy makes the new order the one NextMove
            // walks, which matters only for equal priorities.
            ComboList = new List<ComboMove>();
            _showingRegular = true;
            _showingReorderable = false;

            // copy back over to be regular
            for (int i = 0; i < ComboListReorder.Count; i++)
            {
                ComboList.Add(new ComboMove());
                ComboList[i].CopyValues(ComboListReorder[i]);
            }
        }
    }
}
