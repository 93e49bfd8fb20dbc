/*
 * Keeps one persistent manager that reports whether a player is under a held or special useable
 * effect, and that passes new special effects on to the PlayerAttributes on the same object. Awake
 * registers the first instance and destroys any later one, so the attributes lookup runs only on
 * the instance that is kept. Held effects are read from the global inventory and special effects
 * from the attributes.
 */
using UnityEngine;

namespace VALLARIA
{
    public class PlayerUseableEffectManager : MonoBehaviour
    {
        private static PlayerUseableEffectManager s_instance = null;

        private PlayerAttributes _playerAttributes;

        public static PlayerUseableEffectManager Instance
        {
            get
            {
                // A missing instance is logged, but null is still returned, so callers must handle
                // it.
                if( s_instance == null )
                {
                    Debug.LogError("[PlayerUseableEffectManager::Instance] - Singleton link doesn't exist.");
                }
                return s_instance;
            }
        }

        void Awake()
        {
            if ( s_instance != null )
            {
                if( s_instance != this )
                {
                    Destroy(gameObject);
                }
                Debug.Log("[PlayerUseableEffectManager::Awake] - Duplicate instance found!");
                return;
            }
            else
            {
                s_instance = this;
                DontDestroyOnLoad(gameObject);
            }

            _playerAttributes = GetComponent<PlayerAttributes>();
        }


        public bool IsInEffectHeld( int inPlayerID, UseableHeldEffect inEffect )
        {
            // True when any useable in that player's inventory is a Data_InventoryItem with this
            // held effect. inPlayerID indexes the inventory list directly.
            return PlayerGlobalInventory.instance.PlayerInventories[inPlayerID].UseablesInventory.Items.Exists( o => ( o is Data_InventoryItem ) && ( (o as Data_InventoryItem).HeldEffect == inEffect ) );
        }


        public bool IsInEffectSpecial(PlayerCharacters inPlayerID, UseableSpecialEffect inEffect)
        {          
            // The enum value is used directly as the list index.
            PlayerAttributes.Attributes p = _playerAttributes.Players[(int)inPlayerID];

            if( p == null )
            {
                Debug.LogErrorFormat( "playerAttributes is null PlayerID = {0}", inPlayerID);
                return false;
            }

            return p.SpecialEffects.Exists( o => o.effect == inEffect );
        }


        // Add a special effect handle to the player so we can handle updating or handling the special effect immediately.
        public void AddUseableSpecialEffect( PlayerCharacters inPlayerID, UseableSpecialEffect effect, float duration)
        {
            // Without PlayerAttributes the effect is silently dropped.
            if( _playerAttributes != null )
            {
                _playerAttributes.AddUseableSpecialEffect(inPlayerID, effect, duration);
            }
        }

        


    }
}
