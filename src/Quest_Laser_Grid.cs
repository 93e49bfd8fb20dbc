using UnityEngine;

// used to play sound and particle effect of laser grid on screenlock trigger (2nd scene 6 exits)
public class Quest_Laser_Grid : MonoBehaviour
{
	[SerializeField]
	GameObject[] laserWalls;

	/// <summary>
	/// Out-of-range indices and empty slots are ignored. GetComponentsInChildren skips inactive
	/// children by default.
	/// </summary>
	public void PlayWallParticles(int index)
	{
		if (0 <= index && index < laserWalls.Length)
		{
			if (laserWalls[index] != null)
			{
				ParticleSystem[] temp = laserWalls[index].GetComponentsInChildren<ParticleSystem>();

				for (int i = 0; i < temp.Length; i++)
				{
					temp[i].Play();
				}
			}
		}
	}

}
