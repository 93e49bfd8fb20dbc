/*
 * Relays 3D trigger enter and exit events to UnityEvents assigned in the inspector. Each call
 * passes this component and the other collider, so one listener can tell which relay fired. Start
 * can give a Rigidbody2D a downward velocity of 3 units per second when the test flag is set.
 */
using UnityEngine;

namespace VALLARIA
{
    public class CollisionResponse : MonoBehaviour
    {
        //--Declarations

        [System.Serializable]
        public class ColliderObjectEvent : UnityEngine.Events.UnityEvent<CollisionResponse, Collider> { }
        /// <summary>
        /// Raised on trigger enter with (this relay, other collider).
        /// </summary>
        public ColliderObjectEvent m_Action_Collision;

        public ColliderObjectEvent m_Action_OnTrigger_Exit;

        //--Script-specific stuff not essential to discussion

        public bool bTestGravity;     //for testing -- apply downward velocity

        private void Start() {
            if(bTestGravity) {
                Rigidbody2D rb2d = GetComponent<Rigidbody2D>();
                rb2d.velocity = new Vector2(0, -3);
            }
        } //end Start

        private void OnTriggerEnter(Collider other)
        {
            // Unity still sends trigger messages to a disabled component, so this check is what
            // mutes the relay while it is disabled.
            if (enabled)
            {
                if (m_Action_Collision != null)
                {
                    m_Action_Collision.Invoke(this, other);
                }
            }
        } //end OnTriggerEnter

        private void OnTriggerExit(Collider other) {
            // Same disabled-component guard as on enter, so exits are muted too.
            if (enabled)
            {
                if (m_Action_OnTrigger_Exit != null)
                {
                    m_Action_OnTrigger_Exit.Invoke(this, other);
                }
            }
        }

        private void Update() {

           
        } //end Update

    } //end CollisionResponse

} //end namespace
