/*
 * Holds a list of enemy prefabs and offers two lookups. Each lookup clones the first matching
 * prefab, forces the clone active and returns it, or returns null when nothing matches. Prefabs
 * without an EnemyEnitity component are logged and skipped. One lookup matches by class type; the
 * other matches a normalized name.
 */
using UnityEngine;


namespace VALLARIA
{
    [CreateAssetMenu(fileName = "Data_EnemiesForFactory", menuName = "Data/EnemiesForFactory", order = 1)]
	public class Data_EnemiesForFactory : ScriptableObject
	{
        public GameObject[] prefabEnemies;

        public GameObject GetEnemyPrefab(Data_EnemySpawnPerScene.EnemyToSpawnData getEnemyType)
        {
            for(int i = 0; i < prefabEnemies.Length; i++)
            {
            
                GameObject go = prefabEnemies[i];

                EnemyEnitity enemyEntity = go.GetComponent<EnemyEnitity>();
                
                if(enemyEntity == null)
                {
                    Debug.LogErrorFormat("Cannot get EnemyEntity. Please check code and script: {0}", go.name);
                    continue;    
                }

                if(enemyEntity.ClassType != getEnemyType.mWhomToSpawn)
                    continue;

                // Instantiate copies the prefab's active state, so an inactive prefab yields an
                // inactive clone until SetActive below.
                GameObject goreturn = GameObject.Instantiate(go);

				if(!goreturn.activeSelf)
				{
					goreturn.SetActive(true);
				}

                return goreturn;
            }

            return null;
        }

		public GameObject GetEnemyPrefab(EnemyDataActStats inEnemyDataActStats, EnemyEnitity.enumDifficultyType inDifficultyType)
		{
			// Names are compared lowercased with spaces removed; any name containing
			// "yakuzafemale", such as "Yakuza Female", is collapsed to "yakuzaf" before matching.
			string szEnemyName = inEnemyDataActStats.EnemyName.ToLower();
			szEnemyName = szEnemyName.Replace (" ", string.Empty);

			if (szEnemyName.Contains ("yakuzafemale")) {
				szEnemyName = "yakuzaf";
			}
			for(int i = 0; i < prefabEnemies.Length; i++)
			{
				GameObject go = prefabEnemies[i];

				EnemyEnitity enemyEntity = go.GetComponent<EnemyEnitity>();

				if(enemyEntity == null)
				{
					Debug.LogErrorFormat("Cannot get EnemyEntity. Please check code and script: {0}", go.name);
					continue;    
				}

				string szToCompare = enemyEntity.ClassName.ToLower();
				szToCompare = szToCompare.Replace (" ", string.Empty);

				if(!szToCompare.Equals(szEnemyName))
					continue;

				GameObject goreturn = GameObject.Instantiate(go);

				EnemyEnitity goreturn_enemyEntity = goreturn.GetComponent<EnemyEnitity> ();
				if (enemyEntity != null) {
						// Set before activation, so a clone of an inactive prefab already has this
						// difficulty when it first wakes.
						goreturn_enemyEntity._DifficultyType = inDifficultyType;
				}
				if(!goreturn.activeSelf)
				{
					goreturn.SetActive(true);
				}

				return goreturn;
			}
			Debug.LogErrorFormat("Cannot get EnemyEntity. {0}", inEnemyDataActStats.EnemyName);

			return null;
		}
    }
}
