using UnityEngine;

// Marks, under a ScreenLock, where enemies enter the locked room.
public class ScreenlockSpawnPoint_Enemy : MonoBehaviour 
{
}
