/*
 * Keeps a persistent pool of inactive money objects on a stack, with the pool itself created from
 * a Resources prefab on first access. Awake fills the pool. GetMoneyObject pops and activates an
 * object, or instantiates a fresh one when the stack is empty, and ReturnMoneyObject deactivates
 * an object and pushes it back. The pool also plays a spawn sound at a given position.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoneyObjectPool : MonoBehaviour
{
    private static MoneyObjectPool _instance;
    private Stack<GameObject> _stackAllObjects = new Stack<GameObject>();

    [SerializeField]
    private GameObject _PrefabMoneyObject;

    [SerializeField]
    private int _AmountToPoolStart = 256;

    [EventRef]
    [SerializeField] protected string _OnMoneySpawnSound;

    #region public functions 
    public static MoneyObjectPool Instance
    { 
        get { 
            if(_instance == null){
                // Instantiating the prefab runs its Awake, which assigns _instance before the
                // return below.
                GameObject go = Resources.Load<GameObject>("Prefab/MoneyObjectPool");
                GameObject.Instantiate(go);
            }
            return _instance;
        }
    }
    
    public void Awake()
    {
        // A later copy destroys itself so the first instance stays the only pool.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
         
        gameObject.SetActive(false);

        _instance = this;
        for (int i = 0; i < _AmountToPoolStart; i++)
        {
            GameObject go = (GameObject)Instantiate(_PrefabMoneyObject, this.transform);
            ReturnMoneyObject(go);
        }
        gameObject.SetActive(true);
        DontDestroyOnLoad(_instance.gameObject);
    }
    public GameObject GetMoneyObject()
    { 
        if (_stackAllObjects.Count <= 0){
            GameObject go = (GameObject)Instantiate(_PrefabMoneyObject, this.transform);
            DontDestroyOnLoad(go);
            return go; 
        }
        // A pooled object destroyed elsewhere pops as null and is returned as null.
        GameObject poopedGameObject = _stackAllObjects.Pop();
        if (poopedGameObject != null){
            poopedGameObject.SetActive(true);
        }
        return poopedGameObject;
    }

    public void ReturnMoneyObject(GameObject inGameobject)
    {
        inGameobject.SetActive(false);
        _stackAllObjects.Push(inGameobject);
    }

    public void PlaySpawnSound(Vector3 position) {
        RCGAudio.instance.PlayOneShot(_OnMoneySpawnSound, position);
    }
    #endregion
}
