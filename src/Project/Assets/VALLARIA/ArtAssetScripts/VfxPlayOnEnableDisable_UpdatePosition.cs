using UnityEngine;

namespace VALLARIA 
{
    public class VfxPlayOnEnableDisable_UpdatePosition : VfxPlayOnEnableDisable
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if(mVFXObject != null)
            {
                if( mVFXObject.Vfx != null)
                {
                    mVFXObject.Vfx.transform.position = this.transform.position;
                }
            }
        }
    }
}
