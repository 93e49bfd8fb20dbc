using UnityEngine;
using UnityEngine.SceneManagement;

namespace VALLARIA
{
	public class TriggerProjectileOnDisable : MonoBehaviour
	{
		Team _TeamOfBullet;
		Scene _sceneOfActive;

		// Use this for initialization
		void Start ()
		{
			_TeamOfBullet = GetComponentInParent<Team>();
			_sceneOfActive = SceneManager.GetActiveScene();
		}
	
		// Update is called once per frame
		void Update ()
		{
		
		}

		void OnDisable()
		{
			//ur scene is loading, do not fire
			if (SceneLoader.instance._isSceneLoading)
				return;

			AboboProjectileController temp = GetComponent<AboboProjectileController>();
			if (temp != null)
			{
				if (_TeamOfBullet == null)
				{
					temp.FireProjectile(1, TeamType.Enemy);
				}
				else
				{
					temp.FireProjectile(1, _TeamOfBullet.TeamType);
				}
			}
		}
	}
}
