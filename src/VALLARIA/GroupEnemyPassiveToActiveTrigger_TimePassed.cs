/*
 * Counts fTimeToTrigger down in Update, but only while bSetActive is true; on reaching zero it
 * starts the staggered transition once. Start enables the countdown immediately if no scene
 * transitioner is loaded or it is not fading. Otherwise the countdown begins on the transitioner's
 * fade-in completion event, which is then unsubscribed.
 */
using UnityEngine;

namespace VALLARIA {
    public class GroupEnemyPassiveToActiveTrigger_TimePassed : GroupEnemyPassiveToActiveTrigger
    {
        bool bSetActive;
        UI_SceneTransitioner _sceneTransitioner;

        [SerializeField]
        float fTimeToTrigger = 10.0f;

        // Use this for initialization
        void Start()
        {
            _sceneTransitioner = LoadRequiredAssets.GetLoadedComponent<UI_SceneTransitioner>();
            
            if(_sceneTransitioner == null)
            {
                bSetActive = true;
            }
            else
            {
                if(!_sceneTransitioner.Fading)
                {
                    bSetActive = true;
                }
                else
                {
                    _sceneTransitioner.OnFadeInComplete += _sceneTransitioner_OnFadeInComplete;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            if(bSetActive)
            {
                // Consumes the field itself: at 60 fps, a 10-second value takes about 600 frames
                // from when counting starts.
                fTimeToTrigger -= Time.deltaTime;
                
                if(fTimeToTrigger <= 0f)
                {
                    StartTransition_RandomTime();
                    bSetActive = false; 
                }
            }
        
        }

        void _sceneTransitioner_OnFadeInComplete()
        {
            bSetActive = true;
            if(_sceneTransitioner != null)
            {
                _sceneTransitioner.OnFadeInComplete -= _sceneTransitioner_OnFadeInComplete;
            }
        }

        void OnDestroy()
        {
            // Covers the case where this object is destroyed before the fade-in completes.
            if(_sceneTransitioner != null)
            {
                _sceneTransitioner.OnFadeInComplete -= _sceneTransitioner_OnFadeInComplete;
            }
        }

    }
}
