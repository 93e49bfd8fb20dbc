/*
 * Scrolls the textures of all child RawImages in step by moving one shared uvRect each frame, at
 * _xSpeed and _ySpeed UV units per second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_ScrollingImage : MonoBehaviour
{
    [SerializeField] float _xSpeed;
    [SerializeField] float _ySpeed;

    List<RawImage> m_images;
    private void Awake()
    {
        m_images = new List<RawImage>();

        // Update reads the first entry, so at least one child is required, and each child is
        // expected to carry a RawImage.
        for (var i = 0; i < transform.childCount; i++)
        {
            m_images.Add(transform.GetChild(i).GetComponent<RawImage>());
        }
    }
    void Update()
    {
        // Only the first image's rect is advanced, and it is copied to the rest so they stay
        // aligned. Unscaled time keeps the scroll going while Time.timeScale is 0.
        Rect _uvRect = m_images[0].uvRect;
        _uvRect.x += _xSpeed * Time.unscaledDeltaTime;
        _uvRect.y += _ySpeed * Time.unscaledDeltaTime;

        // Wraps by one whole unit once the offset passes ±1; for example, x = 1.03 becomes 0.03,
        // which keeps offsets bounded.
        if (_xSpeed > 0 && _uvRect.x > 1.0f)
        {
            _uvRect.x -= 1.0f;
        }
        else if (_xSpeed < 0 && _uvRect.x < -1.0f)
        {
            _uvRect.x += 1.0f;
        }

        if (_ySpeed > 0 && _uvRect.y > 1.0f)
        {
            _uvRect.y -= 1.0f;
        }
        else if (_ySpeed < 0 && _uvRect.y < -1.0f)
        {
            _uvRect.y += 1.0f;
        }

        for (var i = 0; i < m_images.Count; i++)
        {
            m_images[i].uvRect = _uvRect;
        }

    }
}
