/*
 * Shows the current level of the character in one player slot as text. Whenever the component is
 * enabled, players spawn or a scene loads, it reads the character for slot _playerNumber from
 * PlayerManager and pulls that character's level from PlayerAttributes. Level-change events arrive
 * for every character, and SetLevelText writes only those matching the cached _playerId. Scene and
 * spawn handlers are attached in OnEnable and detached in OnDisable and OnDestroy, while the
 * level-change handler lives from Start until destruction.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALLARIA;

public class UI_Player_LevelText : MonoBehaviour
{
    /// <summary>
    /// Which player index is this text for
    /// </summary>
    [SerializeField] private int _playerNumber = 0;

    /// <summary>
    /// What CharacterID is this text for
    /// </summary>
    [SerializeField] private PlayerCharacters _playerId;
    /// <summary>
    /// Cached on first enable and reused afterwards.
    /// </summary>
    private TextMeshProUGUI _textMeshPro;

    private void OnEnable()
    {
        if (!_textMeshPro)
        {
            _textMeshPro = GetComponent<TextMeshProUGUI>();
        }

        // _playerNumber must be a valid index into Players; an empty slot keeps the serialized
        // _playerId.
        if (PlayerManager.Instance.Players[_playerNumber] != null)
        {
            _playerId = PlayerManager.Instance.Players[_playerNumber].ClassNameToPlayerCharacter;

            SetLevelText(_playerId, PlayerAttributes.Instance.CurrentLevel((int)_playerId));
        }
        
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        // Handlers are removed in OnDisable, so each enable adds them exactly once.
        PlayerManager.Instance.OnPlayersSpawned += PlayerManager_OnPlayerSpawned;
    }

    private void PlayerManager_OnPlayerSpawned(VALLARIA.Player[] _players)
    {
        if (PlayerManager.Instance.Players[_playerNumber] != null)
        {
            _playerId = PlayerManager.Instance.Players[_playerNumber].ClassNameToPlayerCharacter;

            SetLevelText(_playerId, PlayerAttributes.Instance.CurrentLevel((int)_playerId));
        }
    }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        if (PlayerManager.Instance.Players[_playerNumber] != null)
        {
            _playerId = PlayerManager.Instance.Players[_playerNumber].ClassNameToPlayerCharacter;

            SetLevelText(_playerId, PlayerAttributes.Instance.CurrentLevel((int)_playerId));
        }
    }

    private void Start()
    {
        // Subscribed once here and removed only in OnDestroy, so level changes still update the
        // text while the object is disabled.
        PlayerAttributes.Instance.OnLevelChange += SetLevelText;

        // If no player filled the slot in OnEnable, this uses the inspector-assigned _playerId.
        SetLevelText(_playerId, PlayerAttributes.Instance.CurrentLevel((int)_playerId));
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        PlayerManager.Instance.OnPlayersSpawned -= PlayerManager_OnPlayerSpawned;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        PlayerManager.Instance.OnPlayersSpawned -= PlayerManager_OnPlayerSpawned;

        if (PlayerAttributes.Instance != null && PlayerAttributes.Instance.OnLevelChange != null)
        {
            PlayerAttributes.Instance.OnLevelChange -= SetLevelText;
        }
    }

    /// <summary>
    /// The event broadcasts every character's level change, so the id check drops changes for other
    /// characters.
    /// </summary>
    public void SetLevelText(PlayerCharacters playerId, int level)
    {
        if (_playerId == playerId)
        {
            _textMeshPro.text = level.ToString();
        }
    }
}
