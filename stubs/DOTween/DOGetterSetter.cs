// Stand-in for DG.Tweening.Core.DOGetter / DOSetter (DOTween): the delegates DOTween.To reads and writes a value with.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
