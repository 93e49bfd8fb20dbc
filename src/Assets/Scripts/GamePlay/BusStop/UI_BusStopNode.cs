/*
 * One stop on the bus map. On Awake it caches its BusStopData entry by m_StopName. It then answers
 * the menu's questions about that stop's scene, spawn door, travel cost and unlocked neighbours,
 * and swaps its Image sprite to show the selected, discovered or undiscovered state.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class UI_BusStopNode : MonoBehaviour
{
    [Tooltip("This much match a value in the json/spreadsheet exactly.")]
    [Dropdown("stopNames")]
    public string                   m_StopName;
    /// <summary>
    /// Cached in Awake; every getter below reads it, so they give stop data only after Awake.
    /// </summary>
    private BusStopData.BusStopEntry m_MyDataEntry;

    [SerializeField]
    public Sprite   m_DestinationHeadline;
    [SerializeField]
    public Sprite   m_DestinationBillboard;
    [SerializeField]
    private Sprite  m_ActiveSprite;
    [SerializeField]
    private Sprite  m_DiscoveredSprite;
    [SerializeField]
    private Sprite  m_UndiscoveredSprite;

    private Image   m_Display;

    /// <summary>
    /// Inspector choices for the m_StopName dropdown.
    /// </summary>
    private string[] stopNames = {
        "Bus Stop Crosstown School Front Gate",
        "Bus Stop Crosstown Mall Entrance",
        "Bus Stop Downtown Transit Center",
        "Bus Stop Downtown City Streets",
        "Bus Stop Uptown Shopping Area",
        "Bus Stop Beach Homes",
        "Bus Stop Sanwakai Tower Entrance" };

    /// <summary>
    /// A direction can list several candidate stops, and the first non-empty unlocked one in array
    /// order wins. For example, if Right holds an empty string, a locked stop and an unlocked stop,
    /// the third is returned. With none unlocked, _nextStop is empty and the result is false.
    /// </summary>
    public bool IsNextStopUnlocked(BusStopData.BusStopEntry.NextDir nextDir, out string _nextStop)
    {
        string[] nextStops;
        m_MyDataEntry.m_NextStopDict.TryGetValue(nextDir, out nextStops);
        for(int i  = 0; i < nextStops.Length; i++)
        {
            if(string.IsNullOrEmpty(nextStops[i]))
            {
                // there is no alternative path in this direction
                continue;
            }

            if(Singleton<BusStopData>.instance.IsStopUnlocked(nextStops[i]))
            {
                _nextStop = nextStops[i];
                return true;
            }
        }

        _nextStop = string.Empty;
        return false;
    }

    public string GetDestinationSceneName()
    {
        return m_MyDataEntry.m_SceneName;
    }

    public string GetSpawnAtDoorName()
    {
        return m_MyDataEntry.m_SpawnAtDoorName;
    }

    public float CostToTravelTo()
    {
        return m_MyDataEntry.m_CostToTravelTo;
    }

    /// <summary>
    /// The selected state overrides the unlock state; SetNativeSize then resizes the Image to match
    /// whichever sprite was chosen.
    /// </summary>
    public void ToggleAsSelectedNode(bool bSelected)
    {
        if (bSelected)
        {
            m_Display.sprite = m_ActiveSprite;
        }
        else if(Singleton<BusStopData>.instance.IsStopUnlocked(m_MyDataEntry.m_UniqueName))
        {
            m_Display.sprite = m_DiscoveredSprite;   
        }
        else // not discovered
        {
            m_Display.sprite = m_UndiscoveredSprite;
        }
        m_Display.SetNativeSize();
    }

    private void Awake()
    {
        m_Display = GetComponent<Image>();
        m_MyDataEntry = Singleton<BusStopData>.instance.GetEntry(m_StopName);
    }
}
