/// <summary>
/// Something a player, by index, or a combat entity can interact with, reporting success through an
/// out flag.
/// </summary>
public interface IInteractable
{
    bool CanInteract { get; }
    int InteractPriority { get; }

    void ToggleInteractSymbol(int _player, bool _enabled);
    void Interact(int _player, out bool _successfulInteract);
    void Interact(CombatEntity combatEntity, out bool _successfulInteract);
}
