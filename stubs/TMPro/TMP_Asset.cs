// Stand-in for TMPro.TMP_Asset, TMP_FontAsset, TMP_SpriteAsset (TextMeshPro): font and sprite assets, named objects with no glyph data.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
    }
}
