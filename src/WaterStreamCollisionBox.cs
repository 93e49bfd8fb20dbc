/*
 * Holds a per-box arc value that WaterStreamArch.SetCollisionLocation writes when placing the box
 * along the arc.
 */
using UnityEngine;





public class WaterStreamCollisionBox : MonoBehaviour
{
    #region FIELD
    [SerializeField]
    [Range(0f, 1f)]
    public float _WhenToTurnOn;

    #endregion



    #region PRIVATE_METHOD
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    #endregion
}
