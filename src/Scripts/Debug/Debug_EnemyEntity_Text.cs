/*
 * Keeps this debug text upright every frame and, when a parent CombatEntity exists, sets its local
 * height from that entity's world z plus 5.25.
 */
using UnityEngine;

namespace VALLARIA {
	public class Debug_EnemyEntity_Text : MonoBehaviour {

		Transform mMytransform;
		Transform mTransform_Enemy;

		void Start() {
			mMytransform = transform;
			CombatEntity _Owner = this.GetComponentInParent<CombatEntity> ();
			if (_Owner != null) {
				mTransform_Enemy = _Owner.transform;
			}
		}

		// Update is called once per frame
		void Update() {
			mMytransform.rotation = Quaternion.identity;

			if(mTransform_Enemy != null)
				mMytransform.localPosition = new Vector3(0, mTransform_Enemy.position.z + 5.25f, 1);

		}
	}
}
