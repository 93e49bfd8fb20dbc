/*
 * Text popup that destroys its own GameObject one second after Awake; SetText writes into the
 * assigned TextMeshPro label.
 */
using UnityEngine;
using TMPro;

public class DamageText : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _textMesh;

    public TextMeshProUGUI GetTextMeshPro()
    {
        return _textMesh;
    }

    void Awake()
    {
        // Invoke finds Kill by its string name, so renaming Kill stops the self-destroy.
        Invoke("Kill", 1.0f);
    }

    void Kill()
    {
        Destroy(this.gameObject);
    }

    public void SetText(string text)
    {
        _textMesh.text = text;
    }
}
