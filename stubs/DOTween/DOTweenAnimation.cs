// Stand-in for DG.Tweening.DOTweenAnimation (DOTween Pro): the inspector-made tween component. The game uses it
// only to type a TextMeshPro text on its own GameObject up to endValueString.
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public float duration = 1f;
        public string endValueString = string.Empty;
        public bool autoPlay = true;
        // Inspector settings the scene sets (the portrait dialog types while Time.timeScale is 0).
        public Ease easeType = Ease.OutQuad;
        public bool isIndependentUpdate;
        public Tween tween;

        void Awake()
        {
            CreateTween();
        }

        // A text added after this component is found at Start.
        void Start()
        {
            if (tween == null)
            {
                CreateTween();
            }
        }

        public void CreateTween()
        {
            TMP_Text text = GetComponent<TMP_Text>();
            if (text == null)
            {
                Debug.LogWarning("DOTweenAnimation: no TMP_Text on " + name);
                return;
            }
            tween = DOTween.ToText(() => text.text, x => text.text = x, endValueString, duration)
                .SetEase(easeType).SetUpdate(isIndependentUpdate).SetTarget(text);
            tween.isPlaying = autoPlay;
        }

        public void DOPlay()
        {
            if (tween != null)
            {
                tween.Play();
            }
        }

        public void DOPause()
        {
            if (tween != null)
            {
                tween.isPlaying = false;
            }
        }
    }
}
