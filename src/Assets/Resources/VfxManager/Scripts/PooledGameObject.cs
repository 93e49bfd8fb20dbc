/*
 * GameObjectPool attaches this to each instance it creates, so the instance can give itself back;
 * with no pool assigned, the object is destroyed.
 */
using UnityEngine;

namespace quaveLia
{
    public class PooledGameObject : MonoBehaviour
    {
        /// <summary>
        /// Only the pool sets this.
        /// </summary>
        public GameObjectPool Pool { private get; set; }

        public void ReturnToPool()
        {
            if (Pool != null)
            {
                this.Pool.ReturnObject(this.gameObject);
            }
            else
            {
                Debug.LogError("PooledGameObject did not belong to a pool! Destroying object");
                Destroy(this.gameObject);
            }
        }
    }
}
