/*
 * Tracks the interactables that a combat entity's trigger touches, and performs the interaction
 * when its input asks for one. Entering colliders are filtered: weapons the owner may not take,
 * locked body weapons and used-up weapons are rejected. Accepted ones are stored as a collider
 * plus its IInteractable in two lists, which RemoveInactives prunes separately; players also get
 * the symbol shown. Each trigger stay recomputes InInteractRange on the input. Update waits for a
 * fresh InteractQuick press, picks the highest-priority candidate, interacts, and drops that
 * candidate on success. The trigger callbacks forward to public _New methods, so another component
 * can feed colliders in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALLARIA
{
public class InteractableEntityCollider : MonoBehaviour
{
    /// <summary>
    /// Its InInteractRange and InteractQuick flags are written here. It is cast to PlayerInput
    /// wherever a player id is needed, so symbols are only toggled for player input.
    /// </summary>
    [SerializeField] protected CombatInput _playerInput;

    /// <summary>
    /// Entries are added in pairs with _stayIInteractables but removed by different rules. The two
    /// lists are therefore not index-aligned and are matched by content.
    /// </summary>
    [SerializeField] protected List<Collider> _stays = new List<Collider>();
    protected List<IInteractable> _stayIInteractables = new List<IInteractable>();

    /// <summary>
    /// Latches after a successful interaction and clears only once InteractQuick is released, so a
    /// held button interacts once.
    /// </summary>
    protected bool _justInteracted;

    protected CombatEntity _ownerCombatEntity;

    public List<Collider> Stays { get { return _stays; } }


    EnemyWeaponController _enemyWeaponController;

    /// <summary>
    /// Requires a CombatEntity among the parents, which receives a back-reference to this collider.
    /// The enemy weapon controller stays null for owners without one.
    /// </summary>
    void Awake()
    {
        _ownerCombatEntity = GetComponentInParent<CombatEntity>();
        _ownerCombatEntity._InteractableEntityCollider = this;

        _enemyWeaponController = GetComponentInParent<EnemyWeaponController>();
    }

    public void ResetStays()
    {
        _stays.Clear();
        _stayIInteractables.Clear();
    }
    void OnTriggerEnter(Collider other)
    {
        OnTriggerEnter_New(other);
    }

    public void OnTriggerEnter_New(Collider other)
    {
        // Colliders tagged InteractControl are ignored by enter, stay and exit alike.
        if(HasInteractableEntityCollider(other))
            return;

        if(other.GetComponentInParent<IInteractable>() != null)
        {
            // Prunes before adding. Anything that is not an active InteractEntity is dropped,
            // including other IInteractable types.
            _stayIInteractables.RemoveAll((item) => (item as InteractEntity) == null || !(item as InteractEntity).IsActive);

            Weapon weapon = other.GetComponentInParent<Weapon>();
            if(weapon != null)
            {
                if(_ownerCombatEntity is EnemyEnitity)
                {
                    bool isThisTheSameWeaponAsTheEnemyCanUse = false;
                    if(_enemyWeaponController!= null)
                    {
                        // An enemy only accepts a weapon whose data enum appears in CanUseWeapons.
                        // With no controller, or a weapon without data, the weapon is rejected.
                        for(int i = 0; i < _enemyWeaponController.CanUseWeapons.Length; i++)
                        {
                            if(weapon.GetWeaponData() == null)
                            {
                                continue;
                            }
                            if(weapon.GetWeaponData().enumWeapon == _enemyWeaponController.CanUseWeapons[i])
                            {
                                isThisTheSameWeaponAsTheEnemyCanUse = true;
                                break;
                            }
                        }
                    }


                    if(!isThisTheSameWeaponAsTheEnemyCanUse)
                        return;
                }


                // Handle Body Weapon Checking
                Player p = _ownerCombatEntity as Player;
                if(p != null)
                {

                    //If you equipped weapon is EnemyBody Weapon Controller

                    if(weapon is Weapon_EnemyBody_Controller)
                    {
                        // Check If The Player Unlock The Special Weapon. And then cancle

                        Data_Item dataItem = PlayerGlobalInventory.instance.PlayerInventories[(int)p.ClassNameToPlayerCharacter].MoveInventory.Items.Find(x => x.ItemName == p.HumanWeaponMoveName);

                        // The move is looked up by name in the inventory slot for the player's
                        // character. A missing item blocks the body weapon, and so does an
                        // unacquired one unless UnlockAllMoves is set.
                        if(dataItem == null || ((!GameplayTweaks.instance.UnlockAllMoves) && !((Data_MovesItem)dataItem).Acquired))
                            return;
                    }
                }

                // Weapons with no uses left are never tracked, whoever the owner is.
                if(weapon.GetWeaponUsesLeft() <= 0)
                {
                    return;
                }
            }


            // A collider that enters twice is added twice; exit removes every copy.
            _stays.Add(other);
            _stayIInteractables.Add(other.GetComponentInParent<IInteractable>());

            if(_playerInput is PlayerInput)
            {
                PlayerInput playerInput = _playerInput as PlayerInput;

                // The pair just added is last in the list, so this shows that interactable's
                // symbol.
                _stayIInteractables[_stayIInteractables.Count - 1].ToggleInteractSymbol(playerInput.PlayerID, true);

                if(other.GetComponentInParent<InteractEntity>().AutoInteract)
                    other.GetComponentInParent<InteractEntity>().AttemptAutoInteract(playerInput.PlayerID);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        OnTriggerStay_New(other);
    }

    /// <summary>
    /// Runs only while colliders are tracked. InInteractRange is reset to false first and set true
    /// only when a candidate qualifies, so disallowed owner states leave it false.
    /// </summary>
    public void OnTriggerStay_New(Collider other)
    {
        if(HasInteractableEntityCollider(other))
            return;

        if(_stays.Count > 0)
        {
            RemoveInactives();
            _playerInput.InInteractRange = false;

            if(IsOwnerEntityInDisallowedState())
                return;

            // While carrying, pickups never count, and a pickup's symbol is hidden for a player
            // already holding one. Doors that cannot interact are skipped, and other interactables
            // qualify when CanInteract holds.
            if(_ownerCombatEntity.IsCarryingPickupObject())
            {
                _playerInput.InInteractRange = false;
                for(int i = 0; i < _stayIInteractables.Count; i++)
                {
                    if(_stayIInteractables[i] is Door)
                    {
                        Door d = _stayIInteractables[i] as Door;
                        if(!d.CanInteract)
                            continue;
                    }

                    if(!(_stayIInteractables[i] is PickupObject))
                    {
                        bool thisCanSafelyInteract = true;

                        Player p = _ownerCombatEntity as Player;
                        // The health-drop check uses the collider that raised this callback, not
                        // the entry at index i.
                        InteractEntity_DropHealth drop = other.GetComponentInParent<InteractEntity_DropHealth>();
                        if(p != null && drop != null && !drop.CanApply(p.PlayerID, false))
                            thisCanSafelyInteract = false;

                        if(!_stayIInteractables[i].CanInteract)
                            thisCanSafelyInteract = false;


                        if(thisCanSafelyInteract)
                        {
                            _playerInput.InInteractRange = true;
                            break;
                        }
                    }
                    else
                    {
                        Player p = _ownerCombatEntity as Player;
                        if(p!= null)
                        {
                            PickupObject pObject = _stayIInteractables[i] as PickupObject;
                            if(p.PickupObject != null)
                            {
                                pObject.ToggleInteractSymbol(p.PlayerID, false);
                            }
                        }
                    }
                }
            }
            else
            {
                // When not carrying, the first interactable that can interact and passes its type
                // rule sets the flag. Auto-interact drops do not count, and neither do quest NPCs
                // under a ScreenLock that is not Unlocked.
                for(int i = 0; i < _stayIInteractables.Count; i++)
                {
                    if(!_stayIInteractables[i].CanInteract)
                        continue;

                    bool success = false;
                    if((_stayIInteractables[i] as PickupObject) != null)
                    {
                        // For a player, the pickup's symbol is shown as well.
                        Player p = _ownerCombatEntity as Player;
                        if(p != null)
                        {
                            PickupObject pickup = (_stayIInteractables[i] as PickupObject);
                            pickup.ToggleInteractSymbol(p.PlayerID, true);
                        }
                        success = true; // no matter what, you can always pick up a pickupholder
                    }
                    if((_stayIInteractables[i] as InteractEntity_Drop) != null)
                    {
                        if(!(_stayIInteractables[i] as InteractEntity_Drop).AutoInteract)
                        {
                            success = true; // no matter what, you can always pick up a dropped entity (if NOT auto)
                        }
                    }
                    else if((_stayIInteractables[i] as InteractEntity_QuestNPC) != null)
                    {
                        if(!ScreenLock.Instance ||
                            ScreenLock.Instance.GetState == ScreenLock.State.Unlocked)
                            success = true;
                    }
                    else
                    {
                        success = true;
                    }

                    if(success)
                    {
                        _playerInput.InInteractRange = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only for a non-null collider tagged InteractControl.
    /// </summary>
    bool HasInteractableEntityCollider(Collider inCollider)
    {
        if(inCollider == null)
            return false;

        if(inCollider.CompareTag("InteractControl"))
            return true;
        return false;
    }


    public void OnTriggerExit(Collider other)
    {
        OnTriggerExit_New(other);
    }

    public void OnTriggerExit_New(Collider other)
    {
        if(HasInteractableEntityCollider(other))
            return;

        // Removes every copy of the collider, since enter may have added it more than once.
        while(_stays.Contains(other))
        {
            _stays.Remove(other);
        }

        // The interactable is found by walking up from the exiting collider. Its symbol is hidden
        // for players whether or not it was tracked.
        IInteractable enableDisableChild = Get_IInteractable_FromEnableDisableGameobject(other.transform);
        if(enableDisableChild == null)
            return;

        if(_playerInput is PlayerInput)
        {
            PlayerInput playerInput = _playerInput as PlayerInput;

            enableDisableChild.ToggleInteractSymbol(playerInput.PlayerID, false);
        }

        while(_stayIInteractables.Contains(enableDisableChild))
        {
            _stayIInteractables.Remove(enableDisableChild);
        }


        RemoveInactives();

        // Range is cleared only when no colliders remain; otherwise the next stay recomputes it.
        if(_stays.Count == 0)
        {
            _playerInput.InInteractRange = false;
        }
    }

    /// <summary>
    /// Recurses toward the root and returns the first IInteractable found on a transform, or null
    /// if none exists up to the root.
    /// </summary>
    IInteractable Get_IInteractable_FromEnableDisableGameobject(Transform currentTransform)
    {
        if(currentTransform == null)
            return null;

        IInteractable isIT = currentTransform.GetComponent<IInteractable>();
        if(isIT == null)
        {
            return Get_IInteractable_FromEnableDisableGameobject(currentTransform.parent);
        }
        return isIT;
    }


    /// <summary>
    /// Skips destroyed entries, because the MonoBehaviour test uses Unity's null overload. It also
    /// skips pickups while carrying, and auto-interact entities, which fire from their own timer.
    /// The strict comparison keeps the earliest of equal priorities: priorities 2, 5, 5 return the
    /// first 5. Returns null when every entry is skipped.
    /// </summary>
    IInteractable GetHighestInteract()
    {
        int prio = int.MinValue;
        IInteractable highest = null;


        bool carryingObject = _ownerCombatEntity.IsCarryingPickupObject();

        for(int i = 0; i < _stayIInteractables.Count; i++)
        {
            MonoBehaviour m = (_stayIInteractables[i] as MonoBehaviour);
            if(m == null)
                continue;

            if(_stayIInteractables[i] == null)
                continue;

            if(carryingObject)
            {
                if(_stayIInteractables[i] is PickupObject)
                {
                    continue;
                }
            }

            InteractEntity interactEntity = (_stayIInteractables[i] as InteractEntity);
            if((interactEntity != null) && (interactEntity.AutoInteract))
            {
                continue;
            }

            if(_stayIInteractables[i].InteractPriority > prio)
            {
                prio = _stayIInteractables[i].InteractPriority;
                highest = _stayIInteractables[i];
            }
        }

        return highest;
    }


    /// <summary>
    /// Searches from the end and removes only the first match found, hiding its symbol for players.
    /// It also removes one collider whose parent IInteractable is the same object.
    /// </summary>
    void RemoveThisIInteractable(IInteractable theGuy)
    {

        for(int i = _stayIInteractables.Count - 1; i >= 0; i--)
        {
            if(_stayIInteractables[i] == theGuy)
            {
                if(_playerInput is PlayerInput)
                {
                    PlayerInput playerInput = _playerInput as PlayerInput;

                    (_stayIInteractables[i]).ToggleInteractSymbol(playerInput.PlayerID, false);
                }

                _stayIInteractables.RemoveAt(i);
                int stayIndex = _stays.FindIndex((c) => c != null && c.GetComponentInParent<IInteractable>() == theGuy);
                if(stayIndex >= 0)
                    _stays.RemoveAt(stayIndex);
                break;
            }
        }
    }

    void RemoveInactives()
    {
        // Drops destroyed or disabled colliders.
        _stays.RemoveAll((item) => (item == null || !item.enabled));

        _stayIInteractables.RemoveAll((item) => item == null);


        for(int i = 0; i < _stayIInteractables.Count; i++)
        {
            // Typed as InteractEntity, this null test uses Unity's overload, so destroyed entities
            // are caught here along with non-InteractEntity types. Removed entries have their
            // symbol hidden, and i steps back so the next entry is not skipped.
            InteractEntity entity = _stayIInteractables[i] as InteractEntity;
            if((entity == null) || (!entity.IsActive))
            {
                if(_playerInput is PlayerInput)
                {
                    PlayerInput playerInput = _playerInput as PlayerInput;

                    _stayIInteractables[i].ToggleInteractSymbol(playerInput.PlayerID, false);
                }
                _stayIInteractables.RemoveAt(i);
                i--;
            }
        }



        // A single interactable with no colliders left is dropped; two or more are kept until exit
        // or the checks above remove them.
        if(_stayIInteractables.Count == 1 && _stays.Count == 0)
        {
            _stayIInteractables.RemoveAt(0);
        }


        // Colliders whose object is inactive in the hierarchy are removed, with i stepping back
        // after each removal.
        for(int i = 0; i < _stays.Count; i++)
        {
            if(!_stays[i].gameObject.activeInHierarchy)
            {
                _stays.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// True while the owner's state machine is in any hit, knockdown, bounce, blown-back, lie,
    /// ground-hit, get-up or attack state of the player or enemy sets, or while its Puppet is
    /// master or slave.
    /// </summary>
    bool IsOwnerEntityInDisallowedState()
    {
        return (_ownerCombatEntity.Fsm.IsCurrentState<PlayerGetHit>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<PlayerKnockdown>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<PlayerKnockdownBounce>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<PlayerBlownback>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<PlayerLie>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<PlayerGroundhit>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<PlayerGetup>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<PlayerAttack>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyGetHit>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyKnockdown>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyKnockdownBounce>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyBlownback>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyLie>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyGroundhit>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyGetup>() ||
                _ownerCombatEntity.Fsm.IsCurrentState<EnemyAttack>() ||
                _ownerCombatEntity.Puppet.IsMaster ||
                _ownerCombatEntity.Puppet.IsSlave);
    }

    void Update()
    {
        // Pruning runs every frame, before the owner's CanInteract gate.
        RemoveInactives();

        if(!_ownerCombatEntity.CanInteract())
            return;

        // Acts only on a new press, because _justInteracted blocks repeats until release. A failed
        // attempt leaves the latch clear, so a held button retries each frame.
        if(_playerInput.InteractQuick && !_justInteracted)
        {
            if(_stays.Count >= 1)
            {
                IInteractable fav = GetHighestInteract();

                if((fav as MonoBehaviour) == null)
                    return;

                print("We interacted with" + (fav as MonoBehaviour).name);

                bool _successfulInteract = false;

                // Pickups take the combat-entity overload. Other interactables need a Player on
                // the input's object; a player already holding a pickup first tries the
                // combat-entity overload, then the player-id one.
                if(fav is PickupObject)
                {
                    fav.Interact(_ownerCombatEntity, out _successfulInteract);
                }
                else
                {
                    PlayerInput playerInput = _playerInput as PlayerInput;

                    if(_playerInput != null)
                    {
                        Player attackerPlayer = _playerInput.GetComponent<Player>();
                        if(attackerPlayer == null)
                            return;

                        if(attackerPlayer.PickupObject != null)
                        {
                            fav.Interact(_ownerCombatEntity, out _successfulInteract);

                            if(!_successfulInteract) // no going to pick up, so do the thing
                            {
                                fav.Interact(playerInput.PlayerID, out _successfulInteract);
                            }
                        }
                        else
                        {
                            fav.Interact(playerInput.PlayerID, out _successfulInteract);
                        }
                    }
                }
                // On success, the chosen interactable and one of its colliders are removed and the
                // press is latched.
                if(_successfulInteract)
                {
                    RemoveThisIInteractable(fav);
                    _justInteracted = true;
                }
            }
        }
        else if(!_playerInput.InteractQuick && _justInteracted)
        {
            _justInteracted = false;
        }


        // With nothing in range, the press is consumed, so it is not carried into a later entry.
        if(_stays.Count <= 0)
        {
            _playerInput.InInteractRange = false;
            _playerInput.InteractQuick = false;
        }
    }

    void LateUpdate()
    {

    }
    void DebugLog(string szMessage)
    {
    }
}
}
