/*
 * Drives one player's bus stop travel map. Awake gathers the node and link components and hides
 * the menu; Open shows it, freezes time and fills the itinerary. Each Update counts down a short
 * input block and then reads navigation, confirm and cancel input. Navigation walks between nodes
 * through the per-direction neighbour lists in BusStopData, landing only on unlocked stops.
 * Confirming charges the player, starts a room change to the chosen stop's scene and door, and
 * asks UI_BusStopMenuManager to close both menus. m_SelectionMade and m_WaitForNeutralNavigation
 * make sure one confirm or one stick push acts only once.
 */
using System.Collections.Generic;
using FMODUnity;
using NaughtyAttributes;
using VALLARIA;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UI_BusStopMenu : Singleton<UI_BusStopMenu>
{
    /// <summary>
    /// Seconds of real time after Open during which HandlePlayerInput returns early; it is counted
    /// down with unscaled time because Open sets timeScale to 0, and at 60 fps it lasts about 30
    /// frames.
    /// </summary>
    private const float kBlockInputDuration = 0.5f;
    
    private PlayerInput             m_PlayerInput;
    private UI_BusStopNode          m_CurrentlySelectedNode;
    /// <summary>
    /// The node for the scene the player is standing in, set in OnEnable; confirming while it is
    /// selected only plays the locked sound.
    /// </summary>
    private UI_BusStopNode          m_ResidentNode;
    private List<UI_BusStopNode>    m_Nodes         = new List<UI_BusStopNode>();
    private List<UI_BusStopLineLink>m_LineLinks     = new List<UI_BusStopLineLink>();
    /// <summary>
    /// Set on a successful confirm; it blocks all further input until
    /// FireAction_OnCloseAnimationFinish or a finished scene load clears it.
    /// </summary>
    private bool                    m_SelectionMade;
    /// <summary>
    /// Set when a direction is acted on and cleared only on a frame with no direction, so holding
    /// the stick moves one stop rather than one stop per frame.
    /// </summary>
    private bool                    m_WaitForNeutralNavigation;
    private float                   m_BlockInputCountdown;

    [Tooltip("The children of this object will be used to build a list of all the nodes")]
    [SerializeField]
    private Transform       m_NodesRoot;
    [Tooltip("The children of this object will be used to build a list of all the links")]
    [SerializeField]
    private Transform       m_LineLinksRoot;

    [SerializeField]
    private TextMeshProUGUI  _menuTitle;
    [SerializeField]
    private string           _menuTitleLocKey;

    [SerializeField]
    private float           m_SceneFadeTime = 1.0f;
    [BoxGroup("Itinerary")]
    [SerializeField]
    private TextMeshProUGUI m_ItineraryDepartingPlacard;
    [BoxGroup("Itinerary")]
    [SerializeField]
    private TextMeshProUGUI m_ItineraryDestinationPlacard;
    [BoxGroup("Itinerary")]
    [SerializeField]
    private Image           m_ItineraryDestinationHeadline;
    [BoxGroup("Itinerary")]
    [SerializeField]
    private Image           m_ItineraryDestinationBillboard;

    [BoxGroup("SFX")]
    [SerializeField]
    [FMODUnity.EventRef]
    private string          m_SfxNavigation = string.Empty;
    [Tooltip("This is played when the player tries to move to a next location that's locked.")]
    [BoxGroup("SFX")]
    [SerializeField]
    [FMODUnity.EventRef]
    private string          m_SfxNavigationNextLocked = string.Empty;
    [BoxGroup("SFX")]
    [SerializeField]
    [FMODUnity.EventRef]
    private string          m_SfxConfirmSelection = string.Empty;
    [BoxGroup("SFX")]
    [SerializeField]
    [FMODUnity.EventRef]
    private string          m_SfxCancel = string.Empty;
    [BoxGroup("SFX")]
    [SerializeField]
    [FMODUnity.EventRef]
    private string          m_SfxTravel = string.Empty;

    /// <summary>
    /// Activating the object runs OnEnable first, which makes the current scene's node the
    /// selection; the itinerary lines below read m_CurrentlySelectedNode and depend on that. Both
    /// placards start with the current stop's text.
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);
        GetComponent<Animator>().SetTrigger("Open");
        Time.timeScale = 0f;
        m_BlockInputCountdown = kBlockInputDuration;

        UI_BusStopNode currentDestNode = GetDestinationNodeBySceneName(GetSceneName()); // current location
        string departPlacardKey = Singleton<BusStopData>.instance.GetEntry(currentDestNode.m_StopName).m_LiveTextKey;

        m_ItineraryDepartingPlacard.text = Singleton<Localizer>.instance.GetTranslatedKey(departPlacardKey, FontType.OdinRounded, ref m_ItineraryDepartingPlacard);
        m_ItineraryDestinationPlacard.text = Singleton<Localizer>.instance.GetTranslatedKey(departPlacardKey, FontType.OdinRounded, ref m_ItineraryDestinationPlacard);

        m_ItineraryDestinationHeadline.sprite = m_CurrentlySelectedNode.m_DestinationHeadline; 
        m_ItineraryDestinationBillboard.sprite = m_CurrentlySelectedNode.m_DestinationBillboard;
    }

    /// <summary>
    /// Only starts the close animation and restores timeScale; the object stays active, and Update
    /// keeps running, until FireAction_OnCloseAnimationFinish hides it.
    /// </summary>
    public void Close()
    {
        GetComponent<Animator>().SetTrigger("Close");
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Last step of closing: hides the menu, returns GameState to Playing and clears
    /// m_SelectionMade so the next opening can confirm again.
    /// </summary>
    private void FireAction_OnCloseAnimationFinish()
    {
        gameObject.SetActive(false);
        GameState.CurrentState = GameStates.Playing;
        m_SelectionMade = false;
    }

    private void ToggleLinks(bool onOff)
    {
        foreach(UI_BusStopLineLink link in m_LineLinks)
        {
            link.gameObject.SetActive(onOff);
        }
    }
    
    private void PingLinksForCompleteness()
    {
        foreach(UI_BusStopLineLink link in m_LineLinks)
        {
            link.CheckForCompleteness(true);
        }
    }
    
    /// <summary>
    /// Linear search by exact stop name; returns null when no node carries that name.
    /// </summary>
    private UI_BusStopNode GetNodeWithStopName(string stopName)
    {
        for (int i = 0; i < m_Nodes.Count; i++)
        {
            if(m_Nodes[i].m_StopName == stopName)
            {
                return m_Nodes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Prefers the active scene name from SceneLoader and falls back to Unity's active scene when
    /// that name is null or empty.
    /// </summary>
    private string GetSceneName()
    {
        string curScene = Singleton<SceneLoader>.instance.ActiveScene.SceneName;
        if (string.IsNullOrEmpty(curScene))
        {
            curScene = SceneManager.GetActiveScene().name;
        }
        return curScene;
    }

    private UI_BusStopNode GetDestinationNodeBySceneName(string sceneName)
    {
        for (int i = 0; i < m_Nodes.Count; i++)
        {
            if (m_Nodes[i].GetDestinationSceneName() == sceneName)
            {
                return m_Nodes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// When no node matches the scene, the previous selection is kept and a warning is logged.
    /// </summary>
    private void SetCurrentNodeToMatchingSceneName()
    {
        string sceneName = GetSceneName();
        UI_BusStopNode node = GetDestinationNodeBySceneName(sceneName);
        if (node != null)
        {
            m_CurrentlySelectedNode = node;
        }
        else
        {
            UnityEngine.Debug.LogWarning("No matching node found for scene name " + sceneName);
        }
    }

    /// <summary>
    /// Clears the selection lock whenever SceneLoader finishes loading a scene.
    /// </summary>
    private void SceneLoadedListener()
    {
        m_SelectionMade = false;
    }

    private void HandlePlayerInput()
    {
        if (m_SelectionMade || m_BlockInputCountdown > 0f)
        {
            return;
        }

        // Count serves as the no-direction value. Vertical input is checked before horizontal, and
        // up before down, so an up-right diagonal gives Up.
        BusStopData.BusStopEntry.NextDir nextDir = BusStopData.BusStopEntry.NextDir.Count;

        if(m_PlayerInput.UI_VerticalDir > 0)
            nextDir = BusStopData.BusStopEntry.NextDir.Up;
        else if(m_PlayerInput.UI_VerticalDir < 0)
            nextDir = BusStopData.BusStopEntry.NextDir.Down;
        else if(m_PlayerInput.UI_HorizontalDir > 0)
            nextDir = BusStopData.BusStopEntry.NextDir.Right;
        else if (m_PlayerInput.UI_HorizontalDir < 0)
            nextDir = BusStopData.BusStopEntry.NextDir.Left;
        
        if(m_CurrentlySelectedNode == null)
        {
            // This should theoretically only happen on the first opening of the menu ever.  Startup of the game basically.
            SetCurrentNodeToMatchingSceneName();
        }

        // The direction branch takes precedence, so confirm and cancel are not checked on a frame
        // with a fresh direction.
        if (nextDir != BusStopData.BusStopEntry.NextDir.Count && !m_WaitForNeutralNavigation)
        {
            m_WaitForNeutralNavigation = true;

            // Check to see if it's unlocked and then try moving the selection
            string nextStopName = string.Empty;
            // The selection moves only when the node reports an unlocked neighbour. The old node
            // is repainted as unselected before the new one is marked, and the destination art and
            // placard then follow the new node.
            if (m_CurrentlySelectedNode.IsNextStopUnlocked(nextDir, out nextStopName))
            {
                RCGAudio.instance.PlayOneShot(m_SfxNavigation, Vector3.zero);
                m_CurrentlySelectedNode.ToggleAsSelectedNode(false);
                m_CurrentlySelectedNode = GetNodeWithStopName(nextStopName);
                m_CurrentlySelectedNode.ToggleAsSelectedNode(true);
                m_ItineraryDestinationBillboard.sprite = m_CurrentlySelectedNode.m_DestinationBillboard;
                m_ItineraryDestinationHeadline.sprite = m_CurrentlySelectedNode.m_DestinationHeadline;
                string placardKey = Singleton<BusStopData>.instance.GetEntry(m_CurrentlySelectedNode.m_StopName).m_LiveTextKey;
                m_ItineraryDestinationPlacard.text = Singleton<Localizer>.instance.GetTranslatedKey(placardKey, FontType.OdinRounded, ref m_ItineraryDestinationPlacard);
            }
            else // nextStop was locked
            {
                RCGAudio.instance.PlayOneShot(m_SfxNavigationNextLocked, Vector3.zero);
            }
        }
        else if (m_PlayerInput.UI_Jump && !m_SelectionMade)
        {
            // Check to see if the current selected node is the same as ours, in which case we will stay right here.
            if (m_CurrentlySelectedNode == m_ResidentNode)
            {
                RCGAudio.instance.PlayOneShot(m_SfxNavigationNextLocked, Vector3.zero);
            }
            else
            {
                // The cost comes from the selected stop's data entry and is checked against the
                // inventory of this menu's own player.
                float travelCost = m_CurrentlySelectedNode.CostToTravelTo();
                if (PlayerGlobalInventory.instance.PlayerInventories[m_PlayerInput.PlayerID].CanAfford(travelCost))
                {
                    m_SelectionMade = true;
                    RCGAudio.instance.PlayOneShot(m_SfxConfirmSelection, Vector3.zero);
                    RCGAudio.instance.PlayOneShot(m_SfxTravel, Vector3.zero);
                    PlayerGlobalInventory.instance.TakeMonies(PlayerManager.Instance.Players[m_PlayerInput.PlayerID].ClassNameToPlayerCharacter, travelCost);

                    // Players missing from PlayerManager get SetPlayerDeadValue with their index:
                    // 0 for player one, 1 for player two.
                    if (PlayerManager.Instance.PlayerOne == null)
                        Singleton<PlayerDeathManager>.instance.SetPlayerDeadValue(0);
                    if (PlayerManager.Instance.PlayerTwo == null)
                        Singleton<PlayerDeathManager>.instance.SetPlayerDeadValue(1);
                    
                    // Start transition out.
                    DoorData targetDoor = new DoorData();
                    // Travel reuses the door mechanism: the chosen node's scene and spawn door
                    // form a DoorData, and the change fades over m_SceneFadeTime.
                    targetDoor.ToScene = m_CurrentlySelectedNode.GetDestinationSceneName();
                    targetDoor.ToDoor = m_CurrentlySelectedNode.GetSpawnAtDoorName();
                    targetDoor.DisableDoorAfterPositioning = true;
                    RoomSwitch.instance.ChangeRoom(targetDoor, m_SceneFadeTime, false);

                    // Both players' menus are closed, not only this one.
                    UI_BusStopMenuManager.instance.CloseMenu(UI_BusStopMenuManager.PlayerNum.One);
                    UI_BusStopMenuManager.instance.CloseMenu(UI_BusStopMenuManager.PlayerNum.Two);
                }
                else // Not enough money
                {
                    RCGAudio.instance.PlayOneShot(m_SfxNavigationNextLocked, Vector3.zero);
                }
            }
        }

        else if (m_PlayerInput.UI_Special)
        {
            // Cancel likewise closes both players' menus.
            RCGAudio.instance.PlayOneShot(m_SfxCancel, Vector3.zero);
            UI_BusStopMenuManager.instance.CloseMenu(UI_BusStopMenuManager.PlayerNum.One);
            UI_BusStopMenuManager.instance.CloseMenu(UI_BusStopMenuManager.PlayerNum.Two);
        }
    
        // Runs after the branches, so a flag set earlier this frame stays on while the direction
        // is held and clears on the first neutral frame.
        if(m_WaitForNeutralNavigation && nextDir == BusStopData.BusStopEntry.NextDir.Count )
        {
            m_WaitForNeutralNavigation = false;
        }
    }

    private void Awake()
    {
        // Links are gathered from all children of this menu, inactive ones included, and only when
        // m_LineLinksRoot is assigned; nodes come from under m_NodesRoot.
        if (m_LineLinksRoot != null)
        {
            UI_BusStopLineLink[] links = GetComponentsInChildren<UI_BusStopLineLink>(includeInactive: true);
            m_LineLinks.AddRange(links);
        }
        
        if (m_NodesRoot != null)
        {
            UI_BusStopNode[] nodes = m_NodesRoot.GetComponentsInChildren<UI_BusStopNode>(includeInactive: true);
            m_Nodes.AddRange(nodes);
        }

        m_PlayerInput = GetComponent<PlayerInput>();
        // The menu starts hidden, so OnEnable runs again on each Open that activates it.
        gameObject.SetActive(false);
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished += SceneLoadedListener;
    }

    /// <summary>
    /// Resets the map each time it appears. All links are hidden, then each one shows itself again
    /// if both its stops are unlocked. The current scene's node becomes both the selection and the
    /// resident node, and every node repaints as active, discovered or undiscovered.
    /// </summary>
    private void OnEnable()
    {
        ToggleLinks(false);
        PingLinksForCompleteness();
        SetCurrentNodeToMatchingSceneName();
        m_ResidentNode = m_CurrentlySelectedNode;
        foreach (UI_BusStopNode node in m_Nodes)
        {
            node.ToggleAsSelectedNode(m_CurrentlySelectedNode == node);
        }
        
        _menuTitle.text = Singleton<Localizer>.instance.GetTranslatedKey(_menuTitleLocKey, FontType.OdinRounded, ref _menuTitle);
    }

    // Update is called once per frame
    private void Update()
    {
        // Uses unscaled time because the menu runs while timeScale is 0.
        if (m_BlockInputCountdown > 0f)
        {
            m_BlockInputCountdown -= Time.unscaledDeltaTime;
        }
        HandlePlayerInput();
    }
}
