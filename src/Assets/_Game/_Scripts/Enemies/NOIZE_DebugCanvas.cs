/*
 * Hides the assigned canvas object when play starts.
 */
using UnityEngine;

public class NOIZE_DebugCanvas : MonoBehaviour
{
    [SerializeField] private GameObject _canvas;
    
    private void Start()
    {
        _canvas.SetActive(false);
    }
}
