/*
 * Runs a scripted bomb sequence once every alive player stands inside this object's trigger. Enter
 * and exit callbacks keep lists of player colliders and players. Update starts the sequence when
 * both present players are listed, neither has zero stamina, and the collider count reaches the
 * alive count. The coroutine freezes players and enemy AI and plays beeps. It then fires the
 * explosion event with shake, rumble, sound and effect, and restores control after a configurable
 * wait.
 */
using FMODUnity;
using NaughtyAttributes;
using VALLARIA;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Quest_ExplosionTrigger : MonoBehaviour
{
    /// <summary>
    /// Once set by DelayExplosionSequence it stays set, adding a 3 second wait to the start of
    /// every later sequence.
    /// </summary>
    bool _delayExplosionSequence = false;

    [SerializeField]
    GameObject _aiObject = null;
    [SerializeField]
    Quest_PlantedExplosive _plantedExplosives = null;
    [SerializeField]
    GameObject _explosionVFX = null;
    [SerializeField]
    float _cameraShakeTime;
    [SerializeField]
    float _cameShakeIntensity;

    [SerializeField]
    bool _separateBeepSFX;
    [SerializeField]
    bool _combinedBeepSFX;
    [SerializeField]
    bool _combinedExplosionSFX;
    [BoxGroup("SFX")]
    [SerializeField, EventRef]
    string _beepSFX;
    [BoxGroup("SFX")]
    [SerializeField, EventRef]
    string _explosionSFX;
    [BoxGroup("SFX")]
    [SerializeField, EventRef]
    string _ringSFX;

    [SerializeField]
    RCG_Event _eventOnExplosion;

    /// <summary>
    /// Latch that makes Update stop checking after the sequence first starts.
    /// </summary>
    bool _Tiggered;
	[SerializeField]
	float _returnPlayerInputTime = 1.5f;

    List<Collider> _playerColliders = new List<Collider>();
    List<VALLARIA.Player> _listPlayer = new List<VALLARIA.Player>();

    public void DelayExplosionSequence()
    {
        _delayExplosionSequence = true;
    }

    [Button]
    public void StartExplosionSequence()
    {
        StartCoroutine(CoStartExplosionSequence());
    }

    public void SetAllCollidersEnabled(bool value)
    {
        Collider[] _cols = GetComponents<Collider>();
        for (int i = 0; i < _cols.Length; i++) {
            _cols[i].enabled = value;
        }
    }

    protected IEnumerator CoStartExplosionSequence()
    {
        // Checked only when the coroutine begins, so a later call to DelayExplosionSequence does
        // not affect a sequence already running.
        if(_delayExplosionSequence)
        {
            yield return new WaitForSeconds(3f);
        }

        _aiObject.SetActive(false);

        // For the whole sequence, players lose control and cannot be hit, and enemy AI is turned
        // off. All three are reversed at the end.
        CombatEnitityMainManager.GetInstance( true ).EnableControlsOnAllPlayers( false );
		CombatEnitityMainManager.GetInstance( true ).EnableCanNotGetHitOnAllPlayers( true );
        CombatEnitityMainManager.GetInstance( true ).TurnEnableAllAIOnEnemies(false, true);

        for (int i = 0; i < PlayerManager.Instance.Players.Length; i++)
        {
            if(PlayerManager.Instance.Players[i] != null)
            {       
                PlayerManager.Instance.Players[i].GetComponent<PlayerInput>().LockInput = true;            
            }
        }


        // Disables every collider on this object, including the trigger. Nothing later in the
        // sequence turns them back on.
        Collider[] _cols = GetComponents<Collider>();
        for (int i = 0; i < _cols.Length; i++)
        {
            _cols[i].enabled = false;
        }

        

        yield return new WaitForSeconds(0.25f);
        _plantedExplosives.StopBeepSFX();

        // Setting both beep flags plays four spaced beeps and then four at once. Setting neither
        // plays a single beep.
        if (_separateBeepSFX == true)
        {
            for (int i = 0; i < 4; i++)
            {
                RCGAudio.instance.PlayOneShot(_beepSFX);
                yield return new WaitForSeconds(0.05f);
            }
        }

        if(_combinedBeepSFX == true)
        {
            for (int i = 0; i < 4; i++)
            {
                RCGAudio.instance.PlayOneShot(_beepSFX);
            }
        }

        if(_separateBeepSFX == false && _combinedBeepSFX == false)
        {
            RCGAudio.instance.PlayOneShot(_beepSFX);
        }

        // Without the delay or the spaced beeps, the explosion lands at 0.25 + 3.65 = 3.9 seconds
        // and the ring at 4.65. With the default 1.5 second wait, control returns at 6.15.
        yield return new WaitForSeconds(3.65f);
        EventManager.instance.CallEvent(_eventOnExplosion);

        Singleton<GameplayCamera>.instance.Shake(_cameraShakeTime, _cameShakeIntensity);
        Rumble.RumbleAllControllers(Singleton<RumbleDefs>.instance.EnvExplode);

        if (_combinedExplosionSFX == true)
        {
            for (int i = 0; i < 4; i++)
            {
                RCGAudio.instance.PlayOneShot(_explosionSFX);
            }
        }
            
        if(_combinedExplosionSFX == false)
        {
            RCGAudio.instance.PlayOneShot(_explosionSFX);
        }
            

        // The effect is spawned at the prefab's own position, not at this object.
        Instantiate(_explosionVFX);

        yield return new WaitForSeconds(0.75f);

        RCGAudio.instance.PlayOneShot(_ringSFX);

        yield return new WaitForSeconds(_returnPlayerInputTime);
        for (int i = 0; i < PlayerManager.Instance.Players.Length; i++)
        {
            if (PlayerManager.Instance.Players[i] != null)
            {
                //turn off LockInput
                PlayerManager.Instance.Players[i].GetComponent<PlayerInput>().LockInput = false;
            }
        }

        CombatEnitityMainManager.GetInstance( true ).EnableControlsOnAllPlayers( true );
		CombatEnitityMainManager.GetInstance( true ).EnableCanNotGetHitOnAllPlayers( false );
        CombatEnitityMainManager.GetInstance( true ).TurnEnableAllAIOnEnemies(true, true);
        _aiObject.SetActive(true);
    }

    protected void OnTriggerEnter(Collider _col)
    {

        int alivePlayers = (GlobalSettings.instance.SinglePlayer == true) ? 1 : 2;

        //attempt to get the player
        VALLARIA.Player player = _col.GetComponent<VALLARIA.Player>();
        // A collider is added only once, so repeated enter events for it do not raise the count
        // used in Update.
        if (player != null && !_playerColliders.Contains(_col))
        {
            _playerColliders.Add(_col);
            _listPlayer.Add(player);
        }

        //but only continue if there are still players alive

        int count = PlayerManager.Instance.GetNumberOfAlivePlayers();
        if (count <= 0)
        {
            return;
        }
    }

    private void Update()
    {
        if (_Tiggered)
        {
            return;
        }

        int count = PlayerManager.Instance.GetNumberOfAlivePlayers();
        if (count <= 0)
        {
            return;
        }

        if( _listPlayer.Count <= 0 )
        {
            return;
        }

        Player playerA = PlayerManager.Instance.PlayerOne;
        // When a player slot is filled, that player must be inside; an empty slot is ignored.
        if ( playerA != null && !_listPlayer.Contains( playerA ) )
        {
            return;
        } 

        Player playerB = PlayerManager.Instance.PlayerTwo;
        if ( playerB != null && !_listPlayer.Contains( playerB ) )
        {
            return;
        }

        // A player with zero or less stamina keeps the sequence from starting while that holds.
        if( playerA != null && playerA.Stamina <= 0 )
        {
            return;
        }

        if( playerB != null && playerB.Stamina <= 0 )
        {
            return;
        }

        // In a two-player game with both alive, count is 2, so both colliders must be inside.
        if (_playerColliders.Count >= count)
        {
            _Tiggered = true;
            StartExplosionSequence();
            GetComponent<Collider>().enabled = false;
        }
    }

    protected void OnTriggerExit(Collider _col)
    {
        VALLARIA.Player player = _col.GetComponent<VALLARIA.Player>();
        if (player != null)
        {
            // Leaving removes both entries, so Update waits until the player returns.
            _playerColliders.Remove(_col);
            _listPlayer.Remove(player);
        }
    }
}
