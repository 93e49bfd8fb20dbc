using DG.Tweening;
using RalleLio;

public static class SpriteComponentExtensions
{
    /// <summary>
    /// Tweens a SpriteComponent's color alpha to the given value.
    /// Also stores the SpriteComponent as the tween's target so it can be used for filtered operations
    /// </summary>
    /// <param name="endValue">The end value to reach</param>
    /// <param name="duration">The duration of the tween</param>
	public static Tweener DOFade(this SpriteComponent target, float endValue, float duration)
    {
        return DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
    }
}
