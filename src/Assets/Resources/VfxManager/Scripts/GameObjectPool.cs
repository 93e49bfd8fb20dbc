/*
 * Keeps a stack of inactive copies of m_prefab under this object and hands them out on request.
 * TakeObject creates a copy only when the stack is empty. Each new copy gets a PooledGameObject
 * that points back here, so it can later come back through ReturnObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace quaveLia
{
    public class GameObjectPool : MonoBehaviour
    {
        public GameObject m_prefab;

        private Stack<GameObject> m_pool = new Stack<GameObject>();

        public GameObject TakeObject(bool setActive = true)
        {
            // The pool grows one instance at a time, only when it is empty, and has no upper
            // limit.
            if (m_pool.Count < 1)            
                AddNewInstanceToPool();
            
            GameObject poolObj = m_pool.Pop();

            if(setActive)
                poolObj.SetActive(true);

            return poolObj;
        }

        public void ReturnObject(GameObject obj)
        {
            obj.SetActive(false);
            obj.transform.parent = this.transform;
            m_pool.Push(obj);
        }

		public void ClearPool()
		{
			while (m_pool.Count > 0)
			{
				// Only idle objects are destroyed; instances currently taken out stay alive and
				// still point to this pool.
				Destroy(m_pool.Pop());
			}
		}

        private void AddNewInstanceToPool()
        {
            if (m_prefab == null)
            {
                Debug.LogError("GameObjectPool: Can't AddNewInstanceToPool, prefab isn't set!");
                return;
            }

            GameObject poolObj = (GameObject)Instantiate(m_prefab);
            var pooledObjComp = poolObj.AddComponent<PooledGameObject>();
            pooledObjComp.Pool = this;

            poolObj.SetActive(false);
            poolObj.transform.parent = this.transform;
            m_pool.Push(poolObj);
        }
    }
}
