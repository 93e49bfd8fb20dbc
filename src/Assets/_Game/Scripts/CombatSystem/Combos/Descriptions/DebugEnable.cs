using UnityEngine;

public class DebugEnable : MonoBehaviour
{

    public GameObject _GameObjectToEnable;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
