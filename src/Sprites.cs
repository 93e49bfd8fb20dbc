/*
 * Holds the SpriteComponents under one GameObject so they can be shown or hidden together.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RalleLio;

public class Sprites
{
    private readonly GameObject _gameObject;
    private List<SpriteComponent> _spriteRenderers = new List<SpriteComponent>();

    public Sprites(GameObject gameObject)
    {
        _gameObject = gameObject;
    }

    public void AutoAddSprites()
    {
        SpriteComponent[] sprites = _gameObject.GetComponentsInChildren<SpriteComponent>();
        // Replaces the list with a snapshot; sprites added to the hierarchy later are not affected
        // by Show or Hide until this runs again.
        _spriteRenderers = sprites.ToList<SpriteComponent>();
    }

    public void Show()
    {
        foreach (SpriteComponent sr in _spriteRenderers)
        {
            sr.enabled = true;
        }
    }

    public void Hide()
    {
        foreach (SpriteComponent sr in _spriteRenderers)
        {
            sr.enabled = false;
        }
    }
}
