using UnityEngine;

public static class SaveScene
{
    // gives the scene that the player was last in when they saved
    //
    //  @param saveScene the name of the scene that the player was last in
    //
    public static void Set(string saveScene, string saveDoor)
    {
        // get the persistent data component on the list and tell it the save scene name
        PersistentData.Instance.SaveScene = saveScene;
        PersistentData.Instance.SaveDoor = saveDoor;
    }

    // gives the name of the scene that the player was last if in when they saved
    //
    //  @return the name of the scene that the player was last in
    //
    public static string Get()
    {
        // get the persistent data component on the list and get the save scene name
        return PersistentData.Instance.SaveScene;
    }

    // gives the door in a scene the player will enter to load the player's last saved point
    //
    // @return the door in a scene the player will enter to load the player's last saved point
    //
    public static string GetDoor()
    {
        return PersistentData.Instance.SaveDoor;
    }
}
