/*
 * A singleton, kept across scene loads, that records death state for two player slots indexed by
 * PlayerID. Die marks a slot dead and out of the game, saves the player and takes money. The iris
 * sequence then starts in single player, or in co-op once neither slot holds a living player. That
 * sequence shows the continue-or-exit UI, zooms the iris onto the last dying player's sprite when
 * the UI closes, and then restarts the room or loads the main menu. bStartedIris blocks a second
 * sequence until SceneLoader reports that a loading scene has finished.
 */
using UnityEngine;
using VALLARIA;

/// <summary>
/// PlayerDeathManager: keeps track of player death procedures and revive procedures
/// </summary>
public class PlayerDeathManager : Singleton<PlayerDeathManager>, IAssetable
{
    private Player LastPlayerIris;
    private bool bStartedIris = false;
    /// <summary>
    /// The arrays have length 2, so any PlayerID other than 0 or 1 throws.
    /// </summary>
    private bool[] _playerDead = new bool[2];
    private bool[] _playerIsNotInGame = new bool[2];
    private bool[] _playerCharSelect = new bool[2];

    //////////////////////////////////////////////////////////////////////////////////
    //
    void Awake()
    {
        DontDestroyOnLoad(this);
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished += OnSceneChanged;
    }

    //////////////////////////////////////////////////////////////////////////////////
    //
    public void Die(Player player)
    {
        if (player == null)
        {
            Debug.LogWarning("Player is null");
            return;
        }

        // A repeated Die call for the same slot does nothing until Reset clears the flag.
        if (_playerDead[player.PlayerID])
        {
            return;     // player already dead 
        }

        _playerDead[player.PlayerID] = true;
        _playerIsNotInGame[player.PlayerID] = true;
        player.IsDead = true;

        if (GlobalSettings.instance.SinglePlayer)
        {
            // The second Save runs after stamina is restored to StartingStamina and the money is
            // removed, so those values are what gets saved. Only after that is the live stamina
            // set to 0.
            player.Save();
            player.Stamina = player.StartingStamina;
            PlayerGlobalInventory.instance.SinglePlayerRemoveMoniesOnDeath((global::PlayerCharacters)player.ClassNameToPlayerCharacter);
            UI_HUDManager.Instance.GetPlayerHud(player.PlayerID).PlayMoneyDefeatVFX();
            player.Save();
            player.Stamina = 0;
            player._DoNotSaveOnDestroy = true;
            IrisSequence(player);
        }
        else
        {
            // save player before they revive
            player.Save();
            PlayerGlobalInventory.instance.HalfMonies((global::PlayerCharacters)player.ClassNameToPlayerCharacter);
            UI_HUDManager.Instance.GetPlayerHud(player.PlayerID).PlayMoneyDefeatVFX();

            // The dying player's own slot was already set at 115, so it counts here. For example,
            // if player 1 dies while player 2 lives, no iris starts; if player 2 then dies, both
            // checks fail and the iris starts.
            bool _isPlayerOneAlive = true;
            if (_playerDead[0] == true)
            {
                _isPlayerOneAlive = false;
            }
            if (PlayerManager.Instance.PlayerOne == null)
            {
                _isPlayerOneAlive = false;
            }
            bool _isPlayerTwoAlive = true;
            if (_playerDead[1] == true)
            {
                _isPlayerTwoAlive = false;
            }
            if (PlayerManager.Instance.PlayerTwo == null)
            {
                _isPlayerTwoAlive = false;
            }

            if (!_isPlayerOneAlive && !_isPlayerTwoAlive)
            {
                IrisSequence(player);
            }
            else
            {
                // While a ScreenLock exists, the camera targets are left alone.
                if (ScreenLock.Instance == null )
                {
                    Singleton<GameplayCamera>.instance.SetupTargets();
                }
                
            }
        }
    }
    public void SetPlayerDeadValue(int inPlayer)
    {
        _playerDead[inPlayer] = true;
    }
    public void SetPlayerCharacterSelecting(int _player, bool _isSelecting)
    {
        _playerCharSelect[_player] = _isSelecting;
    }

    //////////////////////////////////////////////////////////////////////////////////
    //
    private void IrisSequence(Player player)
    {


        // Reset runs before the bStartedIris check, so every call clears the death flags,
        // including a repeated call that then returns early.
        Reset();
        Singleton<PlayerDeathManager>.instance.Reset();

        if (bStartedIris == true)
            return;
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "World_1_Detention")
            AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.KilledbyMath, 1);


        Singleton<UI_ContinueOrExit>.instance.SetEnable(true, OnContinueClosed_Callback, player.PlayerID);
        // OnContinueClosed_Callback later reads LastPlayerIris to place the iris zoom.
        LastPlayerIris = player;
        bStartedIris = true;

    }

    void OnContinueClosed_Callback()
    {
        
        Singleton<UI_Iris>.instance.StartZoom(LastPlayerIris.CharacterSprite.RendererPosition, OnIrisFinish);
    }

    /// <summary>
    /// Interm menu decides to continue or exit. This is a callback
    /// </summary>
    void OnIrisFinish()
    {
        // Any ScreenLock is released before either scene change starts.
        if (ScreenLock.Instance != null) { ScreenLock.Instance.ReleaseAsSingleton();}

        bool restart = Singleton<UI_ContinueOrExit>.instance.IsContinueSelected();
        if (restart)
        {
            RestartScene();
        }
        else
        {
            GoToMainMenu();
        }
    }

    public void RestartScene()
    {
        PlayerManager.TriggerBattleStartSequence(0.1f, 2f);
        // If the scene holds a BossDoorDataOnDeath, the restart enters the room through its door
        // data; otherwise the current room is reloaded.
        BossDoorDataOnDeath boss = GameObject.FindObjectOfType<BossDoorDataOnDeath>();
        if (boss != null)
        {
            RoomSwitch.instance.ChangeRoom(boss.GetDoorData(), -1f, false);
        }
        else
        {
            RoomSwitch.instance.ChangeRoom_Reload();
        }
        Singleton<SceneLoader>.instance.ClearCinematics();
    }

    public void GoToMainMenu()
    {
        Singleton<SceneLoader>.instance.SetActiveRCGScene("MainMenu");
        Singleton<SceneLoader>.instance.SecondaryScenes.Clear();
        Singleton<SceneLoader>.instance.UnloadScene(Singleton<SceneLoader>.instance.UIScene);
        // Door data is cleared before the main menu scene loads.
        Singleton<RoomSwitch>.instance.ClearDoorData();
        Singleton<SceneLoader>.instance.LoadActiveScene(-1f, false);
        Singleton<SceneLoader>.instance.ClearCinematics();
    }

    public bool AnyPlayersAlive(bool _UseAlternative = false)
    {
        if (_UseAlternative == false)
        {
            // In single player only slot 0 counts. In co-op any slot not marked dead counts,
            // including a slot that never held a player.
            if (GlobalSettings.instance.SinglePlayer)
            {
                return _playerDead[0] == false;
            }
            else
            {
                foreach (var p in _playerDead)
                {
                    if (p == false) return true;
                }
                return false;
            }
        }
        else
        {
            // The alternative path ignores this manager's flags and asks PlayerManager for its
            // count.
            var playerLeft = PlayerManager.Instance.GetNumberOfAlivePlayers();
            if (playerLeft <= 0)
                return false;

            return true;
        }

    }

    /// <summary>
    /// In co-op this returns true only when exactly one of the two slots is unmarked. Both alive or
    /// both dead both give false.
    /// </summary>
    public bool Only1PlayerAlive()
    {
        if (GlobalSettings.instance.SinglePlayer)
        {
            return (_playerDead[0] == false);
        }
        else
        {
            int _count = 0;
            foreach (var p in _playerDead)
            {
                if (p == false)
                {
                    _count = _count + 1;
                }
            }


            return (_count == 1);
        }
    }

    /// <summary>
    /// Singleton destructor after game stub.
    /// </summary>
    public void Kill()
    {
        DestroyInstance();
    }




    //////////////////////////////////////////////////////////////////////////////////
    // checks if player is dead
    public bool PlayerOneAlive()
    {
        // A not-in-game slot reads as not alive even when its dead flag is clear.
        if (_playerIsNotInGame[0] == true)     // not in game, so not alive
        {
            return false;
        }
        return _playerDead[0] == false;
    }
    public bool PlayerTwoAlive()
    {
        if (_playerIsNotInGame[1] == true)     // not in game, so not alive
        {
            return false;
        }
        return _playerDead[1] == false;
    }
    /// <summary>
    /// Only the not-in-game flag is cleared, so _playerDead stays set and HadPlayerDiedInThisScene
    /// still returns true after a revive.
    /// </summary>
    public void PlayerRevive(int nPlayerID)
    {
        _playerIsNotInGame[nPlayerID] = false;
    }
    public bool HadPlayerDiedInThisScene(int nPlayerID)
    {
        return _playerDead[nPlayerID];
    }
    public bool GetPlayerCharacterSelecting(int _playerId)
    {
        return _playerCharSelect[_playerId];
    }

    //////////////////////////////////////////////////////////////////////////////////
    //
    public void Reset()
    {
        for (int i = 0; i < _playerDead.Length; i++)
        {
            _playerDead[i] = false;
            _playerIsNotInGame[i] = false;
        }
    }

    public void OnSceneChanged()
    {
        bStartedIris = false;
    }
}
