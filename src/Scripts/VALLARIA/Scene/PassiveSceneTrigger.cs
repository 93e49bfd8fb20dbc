/*
 * Converts a passive dialog script into DialogMessages queued on UI_DialogSystem, then raises an
 * RCG_Event and a UnityEvent. Playback starts when a Player collider is still valid after
 * _delayDialogTime from entering the trigger, or when PlayDialog is called directly. Helpers
 * destroy this component or change the object's active state after a short delay.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class PassiveSceneTrigger : MonoBehaviour
{
    [SerializeField] private float _delayDialogTime = 0f;
    [SerializeField] private Data_PassiveDialogScript _scriptToPlay = default;

    public float ManualPassiveDialogTime = 0f;
    [SerializeField] private RCG_Event _eventToCall = default;
    [SerializeField] private UnityEvent _OnPlayDialog = default;
    public bool DisableOnPlaydialog = false;
    private bool CanBePlayed = true;

    public void PlayDialog()
    {
        EventManager.instance.CallEvent(_eventToCall);

        for (int i = 0; i < _scriptToPlay.PassiveDialogLines.Count; i++)
        {
            PassiveDialogLine line = _scriptToPlay.PassiveDialogLines[i];

            DialogMessage message = new DialogMessage();
            message.VOName = _scriptToPlay.ScriptName;
            message.Narrator = line.Character;
            // Characters whose lowercase name contains any of these substrings get
            // PlayerCharacters.Count. Any other name must parse exactly as a PlayerCharacters
            // member, or Enum.Parse throws. Example: "Godai" maps to Count.
            if (!line.Character.ToLower().Contains("pat") &&
                !line.Character.ToLower().Contains("prin") &&
                !line.Character.ToLower().Contains("godai") &&
                !line.Character.ToLower().Contains("yamada"))
            {
                message.PlayerCharacterIfPassive = (PlayerCharacters)System.Enum.Parse(typeof(PlayerCharacters), line.Character);
            }
            else
            {
                message.PlayerCharacterIfPassive = PlayerCharacters.Count;
            }
            message.Character = DialogCharacterTypes.Passive;
            message.Message = Singleton<Localizer>.instance.GetTranslatedKey(line.Dialog, (TextMeshProUGUI)null);
            message.NarratorTextColor = UI_DialogSystem.instance.GetTickerCharacterColor(line.Character);


            DialogCharacterTypes[] overwritters = new DialogCharacterTypes[] {
                DialogCharacterTypes.Boss,
                DialogCharacterTypes.Count,
                DialogCharacterTypes.Player,
                DialogCharacterTypes.System,
                DialogCharacterTypes.Thug
            };

            message.Subtype = DialogSubType.Narration;
            message.Overwritters = overwritters;
            message.HasVO = true;
            // The path and line are joined with no separator between them.
            message.VO = line.VOPath + line.VOLine;

            UI_DialogSystem.instance.AddDialogMessage(message);
        }

        Invoke_OnPlay();

        // CanBePlayed is checked only in CoDelayDialog, so this blocks later trigger entries but
        // not direct PlayDialog calls.
        if (DisableOnPlaydialog)
            CanBePlayed = false;
    }

    private void Invoke_OnPlay()
    {
        if (_OnPlayDialog == null)
            return;

        _OnPlayDialog.Invoke();
    }

    public void DelayedDestroy()
    {
        StartCoroutine(CoDelayedDestroy());
    }

    public void DelayedSetActive(bool _active)
    {
        StartCoroutine(CoDelayedDisable(_active));
    }

    IEnumerator CoDelayedDestroy()
    {
        yield return new WaitForSeconds(0.1f);
        // Removes only this component; the GameObject remains.
        Destroy(this);
    }

    IEnumerator CoDelayedDisable(bool _active)
    {
        yield return new WaitForSeconds(0.5f);
        // Applies whichever active state was requested half a second later, so it can enable as
        // well as disable.
        gameObject.SetActive(_active);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Each entering collider starts its own coroutine, so several entries within the delay can
        // queue the dialog several times while CanBePlayed is still true.
        StartCoroutine(CoDelayDialog(other));
    }

    private IEnumerator CoDelayDialog(Collider other)
    {
        yield return new WaitForSeconds(_delayDialogTime);
        // The collider may have been destroyed during the wait; Unity reports it as null here.
        if (other == null) yield break;

        if (other.GetComponent<VALLARIA.Player>() != null && CanBePlayed)
        {
            PlayDialog();
        }
    }
}
