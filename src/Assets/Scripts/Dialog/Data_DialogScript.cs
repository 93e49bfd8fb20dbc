using System.Collections.Generic;
using UnityEngine;

// A portrait dialog: the lines UI_PortraitDialogSystem plays one after the other.
[CreateAssetMenu(fileName = "DialogScript", menuName = "Dialog/Dialog Script", order = 1)]
public class Data_DialogScript : ScriptableObject
{
    public List<DialogLine> DialogLines = new List<DialogLine>();
}
