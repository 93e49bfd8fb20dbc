/*
 * Clears the watched flag on a named scene so its intro cinematic plays again.
 */
using UnityEngine;

using VALLARIA;

public class SceneLoader_ResetSceneCinematic : MonoBehaviour {

	public string SceneName;
	
	public void ResetCinematic()
	{
		SceneLoader.instance.GetRCGSceneByName(SceneName).CinematicWatched = false;
	}
}
