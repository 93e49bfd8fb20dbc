// What a player carries from one room into the next.
public class PlayerPersist
{
    public PickupObject PickupObject;
}
