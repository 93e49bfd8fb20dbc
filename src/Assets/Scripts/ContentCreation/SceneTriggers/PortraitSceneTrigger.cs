/*
 * Plays a character-specific portrait dialog when the player enters the trigger or PlayDialog is
 * called. It also fires the configured events, either right away or after the portraits finish.
 * OnEnable loads one script per character from the database using the keys, and the coroutine
 * picks the entry whose index equals Player0Character. With _callEventsAfterPortraits set, it
 * subscribes to the portrait system's end callback and unsubscribes inside that handler, so the
 * events fire once per playback.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;
using System.Collections;

public class PortraitSceneTrigger : MonoBehaviour
{
	[SerializeField]
	private float _delayDialogTime = 0;
    [SerializeField]
    private Data_DialogScriptDatabase _scriptDatabase = null;
    [SerializeField]
    private RCG_Event _eventToCall = null;
	[SerializeField]
	private RCG_Event[] _secondaryEventsToCall;
	[SerializeField]
	private UnityEvent _onCallEvent;
	[SerializeField]
	private bool _callEventsAfterPortraits;

    [SerializeField, ValidateInput("ValidateScriptsOrder", "Scripts order is not correct! Should be Misako, Kyoko, Kunio, Riki.")]
    private string[] _scriptKeys = new string[4];

    /// <summary>
    /// Indexed by the integer value of PlayerCharacters, so the key order checked by
    /// ValidateScriptsOrder decides which player sees which script.
    /// </summary>
    private Data_DialogScript[] _scripts = new Data_DialogScript[4];

	private bool _triggered = false;

    public void PlayDialog()
	{
		StartCoroutine(CoDelayDialog());
	}

	private void OnTriggerEnter(Collider other)
	{
		print("PORTRAIT TRIGGER " + other.name);
		
		if(!_triggered && other.GetComponent<VALLARIA.Player>() != null)
		{
			_triggered = true;
			StartCoroutine(CoDelayDialog());
		}
	}

	private IEnumerator CoDelayDialog()
	{
		yield return new WaitForSeconds(0.01f);
        UI_PortraitDialogSystem portraitSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();

        if (_callEventsAfterPortraits)
			portraitSystem.OnPortraitsEnded += OnPortraitsEnded;
		else
			CallEvents();

		portraitSystem.CurrentScript = _scripts[(int)GlobalSettings.instance.Player0Character];
        UI_HUDManager.Instance.SetPlayerHUDPortraitsDefault();
        portraitSystem.PlayPortraits(true);
	}

    private void GetScripts()
    {
        for (int i = 0; i < _scriptKeys.Length; i++)
        {
            _scripts[i] = _scriptDatabase.GetDialogByString(_scriptKeys[i]);
        }
    }

	private void OnPortraitsEnded()
	{
		// Unsubscribing here keeps later portrait sequences, started by other triggers, from
		// calling this trigger's events again.
		UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>().OnPortraitsEnded -= OnPortraitsEnded;
		CallEvents();
	}

    protected void OnEnable()
    {
        GetScripts();
    }

    protected void CallEvents()
	{
		EventManager.instance.CallEvent(_eventToCall);

		for(int i = 0; i < _secondaryEventsToCall.Length; i++)
			EventManager.instance.CallEvent(_secondaryEventsToCall[i]);

		_onCallEvent.Invoke();
	}

    /// <summary>
    /// Inspector check that fails unless there are exactly four keys, none is null, and key i
    /// contains, ignoring case, the name of the PlayerCharacters value cast from i.
    /// </summary>
    protected bool ValidateScriptsOrder(string[] _scripts)
    {
        bool _isValid = true;

        if (_scripts.Length != 4)
        {
            return false;
        }

        PlayerCharacters _charEnum = PlayerCharacters.Misako;

        for (int i = 0; i < 4; i++)
        {
            if (_isValid && _scripts[i] != null)
            {
                _charEnum = (PlayerCharacters)i;
                if (!_scripts[i].ToLower().Contains(_charEnum.ToString().ToLower()))
                {
                    _isValid = false;
                }
            }

            if (_scripts[i] == null)
            {
                _isValid = false;
                break;
            }
        }

        return _isValid;
    }
}
