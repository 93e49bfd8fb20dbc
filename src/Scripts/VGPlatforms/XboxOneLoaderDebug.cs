/*
 * Shows recent Unity log messages on a text label, rebuilding it on every message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.SceneManagement;

public class XboxOneLoaderDebug : MonoBehaviour
{
    private Queue<string> _textQueue = new Queue<string>();
    [SerializeField]
    private TextMeshProUGUI _text;

    private void Awake()
    {
        // Subscription here is paired with the removal in OnDestroy.
        Application.logMessageReceived += LogCallback;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= LogCallback;
    }

    private void LogCallback(string text, string stackTrace, LogType type)
    {
        _textQueue.Enqueue(text);
        // The cap keeps 22 lines: the 23rd message raises the count to 23, so the oldest is
        // dropped.
        if(_textQueue.Count >= 23)
        {
            _textQueue.Dequeue();
        }
        DisplayText();
    }

    private void DisplayText()
    {
        // Cleared first because the loop appends.
        _text.text = string.Empty;
        foreach (string text in _textQueue)
        {
            _text.text += text + "\n";
        }
    }

    private void Update()
    {
    }
}
