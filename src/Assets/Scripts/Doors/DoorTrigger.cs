/*
 * Two trigger components that hand a player off to a Door when the player's collider enters.
 * DoorTrigger sits on the door's own object and forces the room change outright.
 * DoorTrigger_Normal unlocks and interacts with a referenced door, then moves the player to a
 * per-player exit point when the door reports that player leaving.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    public class DoorTrigger : MonoBehaviour
    {
        Door myDoor;

        void Awake()
        {
            // Expects a Door on this same GameObject.
            myDoor = GetComponent<Door>();
        }

        void OnTriggerEnter(Collider other)
        {
            Player player = other.GetComponentInParent<Player>();

            if (player != null)
            {
                Debug.LogFormat("DoorTrigger playerID = {0}", player.PlayerID);
                // A fate time of 1 second and no iris transition are passed straight through to
                // the door's room change.
                myDoor.ForcePlayerLeave(1f, false);
            }    
        }
    }

    public class DoorTrigger_Normal : MonoBehaviour
    {
        [SerializeField]
        Door myDoor;
        [SerializeField]
        Transform[] _WhereToExitDoor;

        void Awake()
        {
            // Subscribing lets PlayerDoorStatusExit on the door call back here with the leaving
            // player's ID.
            myDoor._Action_PlayerLeaveDoor += Door_PlayerLeaveDoorCallback;
            myDoor.CanInteract = false;
            this.gameObject.tag = "Raycast_AIWalk";
        }

        void OnDestroy()
        {
            if(myDoor != null)
                myDoor._Action_PlayerLeaveDoor -= Door_PlayerLeaveDoorCallback;
        }

        void Door_PlayerLeaveDoorCallback(int playerID)
        {
            Player player = PlayerManager.Instance.Players[playerID];
            
            if (player != null)
            {
               // The player ID indexes the exit array, so it needs one Transform per player ID.
               player.transform.position = _WhereToExitDoor[playerID].transform.position;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            Player player = other.GetComponentInParent<Player>();

            if (player != null)
            {
                bool b = false;

                // Unlocking first marks the door's cooldown done and releases one lock, so
                // Interact's cooldown and CanInteract checks can pass.
                myDoor.DoorTrigger_Normal_QuickUnlock();
                myDoor.Interact(player, out b) ;
            } 
        }
    }
}
