using UnityEngine;
using UnityEngine.Events;

namespace VALLARIA
{
    /// <summary>
    /// Drops any CombatEntity that enters into the pit and reports it through OnEntityFall.
    /// </summary>
    public class Pit : MonoBehaviour
    {
        public int _Damage;

        public float _DelayAfterFall;
        
        public GameObject _prefab_VfxToPlay;


        public PitaFallEvent   OnEntityFall;    // called from collision, sends the entity that collided, and the pit (self)
        
        // set this array to teleport player or story scene. more places to be added as needed.
        public Transform[]  _LocationDuringScreenlock;

        /// <summary>
        /// Overrides any tag set on the object in the editor.
        /// </summary>
        void Awake()
        {
            //tag all pits with the same tag as walls
            gameObject.tag = "Raycast_AIWalk"; 
        }

        void Start()
        {

        }

        void Update()
        {

        }

        private void OnTriggerEnter(Collider other)
        {
            // when there is a level transition, there may be a pit trigger that collides.
            if (Singleton<RoomSwitch>.instance.IsChangingRoom()) return;


            CombatEntity entity = other.GetComponent<CombatEntity>();
            if (entity != null)
            {
                // During a screenlock, a player's restore point is taken from the entry for their
                // PlayerID. IDs past the array length or null entries keep the previously saved
                // location.
                if (ScreenLock.Instance != null)
                {
                    Player playerEntity = entity as Player;
                    if (playerEntity != null)
                    {
                        // save out the location of the player falling in the Pit only to restore them should screenlock resolve.
                        int playerNumber = playerEntity.PlayerID;
                        if( playerNumber < _LocationDuringScreenlock.Length )          
                        {
                            Transform temp = _LocationDuringScreenlock[playerNumber];
                            if (temp != null)
                            {
                                playerEntity._FallIntoPit_LastKnownOnGroundLocation = temp.position;
                            }
                        }
                    }
                }

                PlayerInput playerInput = entity.CombatInput as PlayerInput;
                if (playerInput != null)
                {

                }

                // Velocity is cleared before FallIntoPit so the entity does not keep sliding.
                entity.EntityPhysics.Velocity = Vector3.zero;
                entity.FallIntoPit( _DelayAfterFall, _Damage );

                // tell some class that an entity fell in the pit.
                if (OnEntityFall != null)
                {
                    OnEntityFall.Invoke(entity, this);
                }
            }
            else
            {
                // Colliders without a CombatEntity are only logged and never fall.
                Debug.LogErrorFormat("Something Landed in a pit that isn't a CombatEntity, {0}", other.name);
            }
        }
    }
}
