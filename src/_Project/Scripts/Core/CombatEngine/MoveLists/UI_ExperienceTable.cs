/*
 * Shows a level as two digits, the current and next experience as six-digit counters, and a fill
 * bar for progress toward the next level.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ExperienceTable : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _currentLevelText;
    [SerializeField] private TextMeshProUGUI _currentExpText;
    [SerializeField] private TextMeshProUGUI _nextExpText;
    [SerializeField] private Image _levelFill;

    private float _evalTimer;
    private float _delayTime;
    private float _evalTime = 0.6f;
    private int _targetNextEXP;
    private int _targetCurrentEXP;

    /// <summary>
    /// Formats the level with two digits, so 7 shows 07. At level 30 both counters read zeros and
    /// the bar is full. Otherwise the bar is current divided by next, so 450 of 1000 shows 000450
    /// and a 0.45 fill; the zero text and empty fill set just before are replaced within the same
    /// call.
    /// </summary>
    public void UpdateDisplay(int _currentEXP, int _nextEXP, int _currentLevel)
    {
        _currentLevelText.text = string.Format("{0:00}", _currentLevel);
        if (_currentLevel == 30)
        {
            _currentExpText.text = "000000";
            _nextExpText.text = "000000";
            _levelFill.fillAmount = 1.0f;
        }
        else
        {
            _nextExpText.text = string.Format("{0:000000}", _nextEXP);
            _currentExpText.text = string.Format("{0:000000}", 0);
            _levelFill.fillAmount = 0.0f;

            _targetNextEXP = _nextEXP;
            _targetCurrentEXP = _currentEXP;

            _currentExpText.text = string.Format("{0:000000}", _targetCurrentEXP);
            _levelFill.fillAmount = (float)_targetCurrentEXP / (float)_targetNextEXP;

            _evalTimer = _evalTime;
            _delayTime = 0.0f;
        }
    }

    protected void Update()
    {

    }
}
