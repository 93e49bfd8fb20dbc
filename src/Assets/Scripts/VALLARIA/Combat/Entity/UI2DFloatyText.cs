using UnityEngine;
using TMPro;

// Floats a text shown above a character (CombatEntity.DisplayTextAbove) upward while it fades out,
// in unscaled time unless told otherwise (so it still moves while the game is paused or slowed).
public class UI2DFloatyText : MonoBehaviour
{
    public bool _useUnscaleTime = true;

    [SerializeField]
    private float _riseSpeed = 1f;
    [SerializeField]
    private float _fadeTime = 1f;

    private TextMeshProUGUI _text;
    private float _timer;

    private void Awake()
    {
        _text = GetComponentInChildren<TextMeshProUGUI>();
    }

    private void Update()
    {
        float deltaTime = _useUnscaleTime ? Time.unscaledDeltaTime : Time.deltaTime;
        _timer += deltaTime;

        transform.position += Vector3.up * _riseSpeed * deltaTime;

        Color color = _text.color;
        color.a = 1f - Mathf.Clamp01(_timer / _fadeTime);
        _text.color = color;
    }
}
