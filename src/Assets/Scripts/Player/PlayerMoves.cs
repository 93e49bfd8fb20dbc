using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// Builds per-character lookup tables from the PlayerMovesData asset in Awake and keeps the object
/// across scene loads. Each of the first four PlayerCharacters values gets a map from move name to
/// its MoveDescription array, so the asset's Characters array needs at least four entries.
/// GetMoveDescriptions looks a name up directly and throws KeyNotFoundException for an unknown
/// name. GetMoveName searches in reverse with == and returns null when nothing matches.
/// </summary>
public class PlayerMoves : Singleton<PlayerMoves>, IAssetable
{
    [SerializeField] private PlayerMovesData _playerMovesData;
    [SerializeField, ReadOnly] private MovesToDescriptions[] _characterMoves = new MovesToDescriptions[4];

    [System.Serializable]
    private class MovesToDescriptions
    {
        public string CharacterName;
        public int MoveCount;
        /// <summary>
        /// Unity does not serialize a Dictionary, so only CharacterName and MoveCount appear in the
        /// inspector.
        /// </summary>
        public Dictionary<string, MoveDescription[]> MoveList = new Dictionary<string, MoveDescription[]>();        
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        SetupMovesToDescriptions();
    }

    private void SetupMovesToDescriptions()
    {
        for(int i = 0; i < 4; ++i)
        {
            _characterMoves[i] = new MovesToDescriptions();
            _characterMoves[i].CharacterName = ((PlayerCharacters)i).ToString();
            foreach(var entry in _playerMovesData.Characters[i].MovesList)
            {
                // Indexer assignment means that a duplicate move name replaces the earlier entry
                // rather than throwing.
                _characterMoves[i].MoveList[entry.MoveName] = entry.MoveDescriptions;
            }
            _characterMoves[i].MoveCount = _characterMoves[i].MoveList.Count;
        }        
    }

    public MoveDescription[] GetMoveDescriptions(PlayerCharacters character, string moveName)
    {
        return _characterMoves[(int)character].MoveList[moveName];
    }

    public string GetMoveName(PlayerCharacters character, MoveDescription moveDescription)
    {
        foreach(var pair in _characterMoves[(int)character].MoveList)
        {
            foreach(var desc in pair.Value)
            {
                if(desc == moveDescription)
                {
                    return pair.Key;
                }
            }
        }
        return null;
    }
}
