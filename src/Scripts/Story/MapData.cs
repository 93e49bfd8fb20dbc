/*
 * Serializable record for one map scene: whether the player is here now or has been here, plus
 * icons whose showing and hiding each depend on a flag and an event requirement list.
 */
using UnityEngine;

[System.Serializable]
public class MapData
{
    [System.Serializable]
    public class IconData
    {
        public Sprite Icon;
        public bool ShowingIcon;

        [Space]
        public bool ShowRequiresAll;
        public RCG_Event[] ShowIconRequirements;
        public bool ShowRequirementsMet;

        public bool HideRequiresAll;
        public RCG_Event[] HideIconRequirements;

    }

    public string SceneName;
    public bool CurrentlyHere;
    public bool BeenHere;
    public IconData[] Icons;
}
