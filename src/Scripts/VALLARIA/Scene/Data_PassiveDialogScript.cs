using System.Collections.Generic;
using UnityEngine;

// A passive dialog: lines shown in the ticker while the game goes on (PassiveSceneTrigger).
[CreateAssetMenu(fileName = "PassiveDialogScript", menuName = "Dialog/Passive Dialog Script", order = 3)]
public class Data_PassiveDialogScript : ScriptableObject
{
    public string ScriptName = string.Empty;
    public List<PassiveDialogLine> PassiveDialogLines = new List<PassiveDialogLine>();
}
