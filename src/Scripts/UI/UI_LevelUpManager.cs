/*
 * Routes a level-up to one of two indicators: index 0 when _left is true and index 1 otherwise,
 * ignoring right-side calls in single player. The same index picks the controller to rumble when
 * _rumbleOnLevelUp is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALLARIA;

public class UI_LevelUpManager : MonoBehaviour
{
    public static UI_LevelUpManager Instance;

    [SerializeField] private UI_LevelUpIndicator[] _indicators;
    [SerializeField] private bool _rumbleOnLevelUp = true;

    public void ShowLevelUpIndicator(int _level, Dictionary<PlayerAttributeEnum, int> _changedStats, bool _left)
    {
        if (GlobalSettings.instance.SinglePlayer && _left == false)
        {
            return;
        }

        int temp = 0;

        if (_left == false) { temp = 1; }

        if (_rumbleOnLevelUp)
        {
            Rumble.RumbleController(temp, Singleton<RumbleDefs>.instance.UI_Levelup);
        }

        _indicators[temp].OpenIndicator(_level, _changedStats);
    }

    private void OnEnable()
    {
        Instance = this;
    }
}
