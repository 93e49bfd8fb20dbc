/*
 * Bus stop that players interact with to open the bus-stop menu. Whether it can be used is
 * recomputed every frame: this stop must be unlocked in BusStopData, no ScreenLock may be active,
 * and the saved count of unlocked stops must reach kMinimumNumberOfUnlockedBusStops.
 */
using VALLARIA;
using UnityEngine;

public class BusStop : InteractEntity
{
    public const int kMinimumNumberOfUnlockedBusStops = 2;

    [NaughtyAttributes.Dropdown("stopNames")]
    [Tooltip("This *must* be unique. It will be referenced in save data and in data spreadsheets")]
    [SerializeField] private string m_UniqueName;
    /// <summary>
    /// Options for the Dropdown attribute on m_UniqueName; the chosen string is the key passed to
    /// the BusStopData unlock checks.
    /// </summary>
    private string[] stopNames = new string[]
    {
            "Bus Stop Crosstown School Front Gate",
            "Bus Stop Crosstown Mall Entrance",
            "Bus Stop Downtown Transit Center",
            "Bus Stop Downtown City Streets",
            "Bus Stop Uptown Shopping Area",
            "Bus Stop Beach Homes",
            "Bus Stop Sanwakai Tower Entrance"
    };

    public string UniqueName
    {
        get { return m_UniqueName; }
    }

    public static bool AreMinimumNumberOfBusStopsUnlockedForUse()
    {
        return PersistentData.Instance.GetNumberOfUnlockedBusStops() >= kMinimumNumberOfUnlockedBusStops;
    }

    protected override void Awake()
    {
        base.Awake();

        // Starting value only; Update overwrites it every frame with the full set of conditions.
        CanInteract = Singleton<BusStopData>.instance.IsStopUnlocked(m_UniqueName);
    }

    protected override void Update()
    {
        CanInteract = ScreenLock.Instance == null && Singleton<BusStopData>.instance.IsStopUnlocked(m_UniqueName) && AreMinimumNumberOfBusStopsUnlockedForUse();
        base.Update();

        // The prompt icon and text depend only on the global unlocked count, so with two or more
        // stops unlocked they show even at a stop that is itself still locked.
        _interactSymbol.gameObject.SetActive(AreMinimumNumberOfBusStopsUnlockedForUse());
        _promptText.gameObject.SetActive(AreMinimumNumberOfBusStopsUnlockedForUse());
    }

    public override void Interact(CombatEntity combatEntity, out bool _successfulInteract)
    {
        _successfulInteract = false;

        Player player = combatEntity as Player;

        if (player)
        {
            Interact(player.PlayerID, out _successfulInteract);
        }
    }

    public override void Interact(int _playerID, out bool _successfulInteract)
    {
        _successfulInteract = false;
        if (CanInteract && ScreenLock.Instance == null)
        {
            // The player ID is cast directly to the menu's PlayerNum enum, so IDs must line up
            // with that enum's values.
            UI_BusStopMenuManager.instance.OpenMenu((UI_BusStopMenuManager.PlayerNum)_playerID);
            _successfulInteract = true;
        }
    }
}
