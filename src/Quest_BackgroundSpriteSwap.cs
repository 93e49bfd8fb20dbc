/*
 * Swaps a sprite renderer's sprite to an entry of a configured array by index. An index outside
 * the array, such as 3 with three sprites, only logs an error and leaves the sprite unchanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Quest_BackgroundSpriteSwap : MonoBehaviour
{
    [SerializeField]
    SpriteRenderer _spriteRenderer = null;
    [SerializeField]
    Sprite[] _sprites = null;
    
    public void SetSpriteToIdx(int _spriteIndex)
    {
        if (_spriteIndex < _sprites.Length && _spriteIndex >= 0)
        {
            _spriteRenderer.sprite = _sprites[_spriteIndex];
        }
        else
        {
            Debug.LogError("Sprite Index " + _spriteIndex + " is not a valid index! Sprites Count: " + _sprites.Length);
        }
    }
}
