/*
 * Singleton that wires the gameplay Cinemachine setup. Shortly after Start, it chooses what the
 * virtual camera follows: a non-player CameraTarget if one exists, otherwise a target group. In
 * that group, slots 0 and 1 hold the two players' camera targets and slot 2 may be weighted in for
 * a boss. It also forwards shake requests to a child CameraShake, exposes the brain and camera
 * transforms, and applies a tweakable zoom as an orthographic size.
 */
using UnityEngine;

using Cinemachine;
using VALLARIA;

public class GameplayCamera : Singleton<GameplayCamera>
{
    CinemachineVirtualCamera _virtualCamera;
    CameraShake _cameraShake;
    CinemachineBrain _cameraBrain;

    [SerializeField]
    private bool _Debug_TurnOff_CameraFollowBothPlayerAndBoss = false;

    public Camera Camera { get; set; }

    private float _debugZoom;

    [SerializeField]
    private bool _followTargets = true;

    private void Awake()
    {
        _virtualCamera = GetComponentInChildren<CinemachineVirtualCamera>();
        _cameraShake = GetComponentInChildren<CameraShake>();
        // The true flag lets an inactive brain be found, so EnableCinemachineBrain can later
        // switch it on.
        _cameraBrain = GetComponentInChildren<CinemachineBrain>(true);//including inactive

        instance.Camera = GetComponentInChildren<Camera>();
    }

    private void Start()
    {
        // SetupTargets runs 0.1 seconds after Start rather than immediately; it is public, so it
        // can also be called again later.
        Invoke("SetupTargets", 0.1f);
    }

    private void Update()
    {
        SetDebugOrthoSize();
    }

    public void SetupTargets()
    {
        if (_followTargets == false)
            return;

        // While the screen lock holds the camera, follow targets are left untouched.
        if (ScreenLock.Instance != null && ScreenLock.Instance.IsCameraLocked())
        {
            return;
        }

        // Set the follow camera if it has not been set
        if (_virtualCamera && _virtualCamera.Follow == null)
        {
            // Picks the first CameraTarget that is not under a Player. It only applies when Follow
            // is still empty, so an existing follow target is never replaced.
            CameraTarget cameraTarget = System.Array.Find(FindObjectsOfType<CameraTarget>(), t => t.GetComponentInParent<VALLARIA.Player>() == null);

            // If there's a camera target, set the target. 
            // This should catch cases where a UI object is a target. For example, the level 2 vs. Brutus cut-scene
            if (cameraTarget != null)
            {
                _virtualCamera.Follow = cameraTarget.transform;
            }
        }

        // Add all the players to the tracked group
        CinemachineTargetGroup gTargetGroup = GetComponentInChildren<CinemachineTargetGroup>();

        if (gTargetGroup != null)
        {
            VALLARIA.Player[] players = PlayerManager.Instance.Players;

            float fPlayer1TargetWeight = 0;
            Transform targetTransform_Player1 = null;

            float fPlayer2TargetWeight = 0;
            Transform targetTransform_Player2 = null;
            for (int i = 0; i < players.Length; i++)
            {
                VALLARIA.Player aPlayer = players[i];
                if (aPlayer == null) continue;

                PlayerInput playerInput = aPlayer.GetComponent<PlayerInput>();
                CameraTarget cameraTarget = aPlayer.GetComponentInChildren<CameraTarget>();

                if (aPlayer == null || cameraTarget == null)
                {
                    continue;
                }

                // PlayerID 0 fills slot 0 and PlayerID 1 fills slot 1, but only for a living,
                // active player; if two players share an ID, the later one wins.
                if (playerInput.PlayerID == 0 && aPlayer.IsDead == false && aPlayer.gameObject.activeSelf)
                {
                    targetTransform_Player1 = cameraTarget.transform;
                    fPlayer1TargetWeight = 1.0f;
                }
                else if (playerInput.PlayerID == 1 && aPlayer.IsDead == false && aPlayer.gameObject.activeSelf)
                {
                    targetTransform_Player2 = cameraTarget.transform;
                    fPlayer2TargetWeight = 1.0f;
                }

            }

            // A missing, dead or inactive player leaves its slot with a null target and weight 0,
            // so the group frames only the remaining player.
            gTargetGroup.m_Targets[0].target = targetTransform_Player1;
            gTargetGroup.m_Targets[0].weight = fPlayer1TargetWeight;

            gTargetGroup.m_Targets[1].target = targetTransform_Player2;
            gTargetGroup.m_Targets[1].weight = fPlayer2TargetWeight;

            // Slot 2 is only touched when the group has more than two entries. Its weight is
            // raised to 1 for a qualifying boss but never lowered here.
            if (_Debug_TurnOff_CameraFollowBothPlayerAndBoss == false && (gTargetGroup.m_Targets.Length > 2))
            {
                // Only the first boss found is considered; the listed boss types below keep the
                // camera off the boss.
                BossBaseEntity boss = FindObjectOfType<BossBaseEntity>();

                bool bIsCameraBetweentPlayerAndBoss = true;
                if (boss == null)
                {
                    bIsCameraBetweentPlayerAndBoss = false;
                }

                if (boss is MisuzuEntity)
                {
                    bIsCameraBetweentPlayerAndBoss = false;
                }

                if (boss is SeamstressEnitity)
                {
                    bIsCameraBetweentPlayerAndBoss = false;
                }
                if (boss is NOIZE_Entity)
                {
                    bIsCameraBetweentPlayerAndBoss = false;
                }
                if (boss is AboboEntity)
                {
                    bIsCameraBetweentPlayerAndBoss = false;
                }
                if (boss is SabukoEntity)
                {
                    bIsCameraBetweentPlayerAndBoss = false;
                }

                if (boss is HasabeAndMamiBossEntity)
                {
                    bIsCameraBetweentPlayerAndBoss = false;
                }

                if (bIsCameraBetweentPlayerAndBoss)
                {
                    gTargetGroup.m_Targets[2].weight = 1.0f;
                }
            }

            // Reached when no non-player CameraTarget was found, so the camera follows the group's
            // transform.
            if (_virtualCamera && _virtualCamera.Follow == null)
            {
                _virtualCamera.Follow = gTargetGroup.transform;
            }
        }
        else
        {
            Debug.LogError("NO Target Group found! this is a huge issue to follow the player(s) and other things");
        }
    }

    /// <summary>
    /// These wrappers do nothing when no CameraShake child exists.
    /// </summary>
    public void Shake(float initialTime = 0.15f)
    {
        if (_cameraShake != null)
        {
            _cameraShake.Shake(initialTime);
        }
    }

    public void Shake(CameraShakeDesc description)
    {
        if (_cameraShake != null)
        {
            _cameraShake.Shake(description);
        }
    }

    public void Shake(float initialTime, float intensity)
    {
        if (_cameraShake != null)
        {
            _cameraShake.Shake(initialTime, intensity);
        }
    }

    public void StopShake()
    {
        if (_cameraShake != null)
        {
            _cameraShake.Stop();
        }
    }

    public Transform GetCameraTransform(bool virtualCamer = true)
    {
        if (virtualCamer)
            return _virtualCamera.transform;
        else
            return Camera.transform;
    }

    public void EnableCinemachineBrain(bool bEnable)
    {
        _cameraBrain.enabled = bEnable;
    }

    public void SetCinemachineBrainPosition(Vector3 inNewPos)
    {
        _cameraBrain.transform.position = inNewPos;
    }

    /// <summary>
    /// A CameraZoom of 0 disables the override, and _debugZoom ensures the lens only changes when
    /// the value changes. For example, a zoom of 2 gives 270 / (16 × 2) = 8.4375 as the
    /// orthographic size.
    /// </summary>
    void SetDebugOrthoSize()
    {
        if (GameplayTweaks.instance.CameraZoom != 0.0f && Mathf.Approximately(_debugZoom, GameplayTweaks.instance.CameraZoom) == false)
        {
            _debugZoom = GameplayTweaks.instance.CameraZoom;
            float orthoSize = 270.0f / (16.0f * GameplayTweaks.instance.CameraZoom);
            Debug.Log(string.Format("Camera Zoom: {0}({1})",(int)GameplayTweaks.instance.CameraZoom,orthoSize));

            _virtualCamera.m_Lens.OrthographicSize = orthoSize;
        }

    }
}
