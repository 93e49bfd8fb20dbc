/*
 * Sets a TextMeshProUGUI's text to the translation of a serialized key plus a suffix, once the
 * Localizer and GlobalSettings singletons both exist. If either is missing, a coroutine polls
 * every 0.1 seconds until both appear. Start then subscribes to settings changes so the text
 * refreshes, and OnDestroy unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class LocalizeTextMeshPro : MonoBehaviour
{
	[SerializeField] private string _key;
	[SerializeField] private string _customSuffix;

	private TextMeshProUGUI _textMeshPro;

	void OnEnable()
	{
		if( Localizer.instance != null && GlobalSettings.instance != null )
		{
			Localize();
		}
		else
		{
            StartCoroutine( CoWaitToLocalize() );
		}
	}

    IEnumerator CoWaitToLocalize()
    {
		while( Localizer.instance == null || GlobalSettings.instance == null )
		{
            yield return new WaitForSeconds( 0.1f );
		}

		Localize();
	}

    void Awake()
	{
		_textMeshPro = GetComponent<TextMeshProUGUI>();
	}

    IEnumerator Start()
	{
		yield return StartCoroutine( CoWaitToLocalize() );

		// Subscribing only after the wait keeps GlobalSettings.instance from being null here.
		GlobalSettings.instance.OnSettingsChanged += Localize;

		Localize();
	}

    void OnDestroy()
    {
        if( GlobalSettings.instance != null && GlobalSettings.instance.OnSettingsChanged != null )
        {
			GlobalSettings.instance.OnSettingsChanged -= Localize;
        }
    }

    public void Localize()
    {
		if( _textMeshPro == null )
		{
			_textMeshPro = GetComponent<TextMeshProUGUI>();
		}

        // _textMeshPro is passed by ref, so the call may replace the referenced component before
        // its text is assigned.
        _textMeshPro.text = Localizer.instance.GetTranslatedKey( _key, FontType.KOMTITA, ref _textMeshPro ) + _customSuffix;   
    }
}
