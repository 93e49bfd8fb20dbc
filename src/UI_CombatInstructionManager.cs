/*
 * Forwards show and clear requests to one of several UI_CombatInstruction popups chosen by index,
 * and publishes itself through a static Instance while enabled.
 */
using UnityEngine;

public class UI_CombatInstructionManager : MonoBehaviour
{
    #region Singleton

    public static UI_CombatInstructionManager Instance;

    #endregion


    #region Inspector Fields

    /// <summary>
    /// Callers index this array directly, so an index outside its bounds throws.
    /// </summary>
    [SerializeField] private UI_CombatInstruction[] _combatInstructions;

    #endregion


    public void ClearAllCombatInstructions(int _index)
    {
        _combatInstructions[_index].ClearAllCombatInstructions();
    }

    public void ShowAvailableInDojo(int _index)
    {
        _combatInstructions[_index].ShowAvailableInDojo();
    }

    public void ShowCombatInstruction(int _index, Data_MovesItem _move)
    {
        _combatInstructions[_index].ShowCombatInstruction(_move);
    }

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    private void OnEnable()
    {
        // Instance is set on enable and cleared on disable, so callers see null while this object
        // is disabled.
        Instance = this;
    }

    private void OnDisable()
    {
        Instance = null;
    }
}
