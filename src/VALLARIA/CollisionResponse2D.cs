using UnityEngine;


namespace VALLARIA
{
    public class CollisionResponse2D : MonoBehaviour
    {
        //--Declarations

        [System.Serializable]
        public class Collider2DObjectEvent : UnityEngine.Events.UnityEvent<Collider2D> { }
        /// <summary>
        /// Listeners get only the other collider, not which responder fired.
        /// </summary>
        public Collider2DObjectEvent m_Action_Collision = null;

        //--Script-specific stuff not essential to discussion

        public bool bTestGravity;     //for testing -- apply downward velocity

        private void Start()
        {
            if (bTestGravity)
            {
                // Throws unless a Rigidbody2D is attached.
                Rigidbody2D rb2d = GetComponent<Rigidbody2D>();
                rb2d.velocity = new Vector2(0, -3);
            }
        } //end Start

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Trigger messages still arrive while disabled; this check silences them.
            if (enabled)
            {
                if (m_Action_Collision != null)
                {
                    m_Action_Collision.Invoke(other);
                }
            }
        } //end OnTriggerEnter2D

        private void Update()
        {


        } //end Update

    } //end class

} //end noamespace
