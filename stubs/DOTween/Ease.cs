// Stand-in for DG.Tweening.Ease (DOTween): the ease types the game uses (Linear) and DOTween's default (OutQuad).
namespace DG.Tweening
{
    public enum Ease
    {
        Linear = 1,
        OutQuad = 6
    }

    internal static class EaseCurve
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad:
                    return -t * (t - 2f);
                default:
                    return t;
            }
        }
    }
}
