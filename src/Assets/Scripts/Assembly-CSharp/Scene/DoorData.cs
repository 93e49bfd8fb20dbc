using UnityEngine;

// Where a door leads (scene and door there), where players stand when they come out of it and how it is entered.
// A value: RoomSwitch keeps copies of the current and previous doors.
[System.Serializable]
public struct DoorData
{
    public string ToScene;
    public string ToDoor;
    public Transform SpawnPoint1;
    public Transform SpawnPoint2;
    public DoorEnterDirection DoorEnterDirection;
    public DoorEnterDirection DoorEnterDirection_Alternative;
    public bool UseAlternativeDirectionToo;
    public bool DisableDoorAfterPositioning;
    public bool CanEnterDoorByFalling;
    public bool RemoveWeapon;
    public bool FaceRight;
}
