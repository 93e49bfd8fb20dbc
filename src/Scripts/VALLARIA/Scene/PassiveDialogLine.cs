using System;

// One line of a passive (ticker) dialog: who speaks, the localization key of what is said and its voice-over event.
[Serializable]
public class PassiveDialogLine
{
    public string Character = string.Empty;
    public string Dialog = string.Empty;
    public string VOPath = string.Empty;
    public string VOLine = string.Empty;
}
