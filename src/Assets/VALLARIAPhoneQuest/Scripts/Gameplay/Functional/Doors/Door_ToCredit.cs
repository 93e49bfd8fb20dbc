/*
 * A door that leads to the credits. Before the normal room change it turns on the new-game options
 * and the credits extras. When a cinematic name is set, it also configures the credit scene to
 * play that cinematic as an unwatched intro.
 */
using UnityEngine;
using NaughtyAttributes;

public class Door_ToCredit : Door
{
    [BoxGroup("Cinimatic to play")]
    [SerializeField]
    private string _CinimaticToPlay = string.Empty;

    public override void ForcePlayerLeave(float _overrideFateTime = -1f, bool _irisInTransistion = false)
    {
        PersistentData.Instance.SetShowNewGameOptions(true);
        UI_ScreenCredits.ShowExtras = true;

        if (SceneLoader.instance != null)
        {
            var creditScene = SceneLoader.instance.GetCreditScene();
            if (creditScene != null && !string.IsNullOrEmpty(_CinimaticToPlay))
            {
                creditScene.CinematicName = _CinimaticToPlay;
                creditScene.HasIntroCinematic = true;
                creditScene.CinematicWatched = false;
            }
        }

        base.ForcePlayerLeave(_overrideFateTime, _irisInTransistion);
    }
}
