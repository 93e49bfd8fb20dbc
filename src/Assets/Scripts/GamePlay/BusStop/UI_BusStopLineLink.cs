/*
 * Shows or hides a map line between two bus stops, depending on whether both of its end stops are
 * unlocked in BusStopData.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class UI_BusStopLineLink : MonoBehaviour
{
    [Dropdown("stopNames")]
    public string m_PointA;
    /// <summary>
    /// These are the inspector choices for the m_PointA and m_PointB dropdowns; a link only appears
    /// once both chosen names report as unlocked.
    /// </summary>
    private string[] stopNames = {
        "Bus Stop Crosstown School Front Gate",
        "Bus Stop Crosstown Mall Entrance",
        "Bus Stop Downtown Transit Center",
        "Bus Stop Downtown City Streets",
        "Bus Stop Uptown Shopping Area",
        "Bus Stop Beach Homes",
        "Bus Stop Sanwakai Tower Entrance",
    };
    [Dropdown("stopNames")]
    public string m_PointB;
    
    private void Awake()
    {
        CheckForCompleteness(true);
    }

    /// <summary>
    /// Returns true only when both stops are unlocked; with doEnableDisable false it just reports
    /// the result and leaves the object's active state alone.
    /// </summary>
    public bool CheckForCompleteness(bool doEnableDisable)
    {
        if (Singleton<BusStopData>.instance.IsStopUnlocked(m_PointA) && Singleton<BusStopData>.instance.IsStopUnlocked(m_PointB))
        {
            if (doEnableDisable)
            {
                gameObject.SetActive(true);
            }
            return true;
        }

        if (doEnableDisable)
        {
            gameObject.SetActive(false);
        }
        return false;
    }
}
