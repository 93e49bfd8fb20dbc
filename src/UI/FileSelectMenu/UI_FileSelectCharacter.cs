/*
 * Shows one character's level badge on a save slot. Kunio and Riki stay hidden until the game has
 * been beaten. Otherwise the badge shows the stored level, floored at 1 so that an unset or zero
 * level reads "Lvl 1".
 */
using VALLARIA;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_FileSelectCharacter : MonoBehaviour
{
    [SerializeField]
    PlayerCharacters _characterType = PlayerCharacters.Kunio;
    [SerializeField]
    TextMeshProUGUI _levelText = null;
    
    public void UpdateCharacter(bool _hasBeatenGame)
    {
        if (_characterType == PlayerCharacters.Kunio || _characterType == PlayerCharacters.Riki)
        {
            if (!_hasBeatenGame)
            {
                gameObject.SetActive(false);
                return;
            }
        }

        string character = _characterType.ToString();
        int level = Mathf.Max(1, PersistentData.Instance.Level.Get(character));
        _levelText.text = string.Format("Lvl {0}", Mathf.Max(level, 1));
        gameObject.SetActive(true);
    }
}
