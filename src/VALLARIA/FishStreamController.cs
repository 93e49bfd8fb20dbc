/*
 * Runs a boss "fish stream" attack that places pooled WaterStreamArch objects at targets and
 * starts them, and scrolls a shared body texture every frame. StartFishStreamAttack caches the
 * player list and starts a coroutine. The coroutine fires one arch near the SabukoEntity, then
 * volleys at each player, with waits in between, for a set number of rounds. SummonWave claims an
 * inactive arch and picks one of three placements. Two of them consult RaycastWallCheck, so the
 * arch is turned away from nearby geometry. StopStream ends the coroutine but leaves arches that
 * have already started alone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

namespace VALLARIA
{
    public class FishStreamController : MonoBehaviour
    {
        public float _OffsetFirstStartX = 0f;
        private List<CombatEntity> _lstAllPlayers;

        private SabukoEntity _SabukoEntity;

        public WaterStreamArch[] _WaterStreamArch;

        private Vector2 vec2_TextureOffset;
        public Material m_BodyMaterialToSet;

        public int _howManyToFire = 3;
        public float _DurationAfterFirstShot = 2f;
        public float _DurationBetweenShotStart = 5f;
        public float _FirstShotDelayStart = 1f;
        public float _AfterFirstShotDelayStart = 1f;

        public float _SpeedOfTexture = 1f;
        void Awake()
        {
            _SabukoEntity = FindObjectOfType<SabukoEntity>();
        }

        void Update()
        {
            // Scrolls leftward and wraps at -1, keeping the offset in (-1, 0]. With speed 1, an
            // offset of -0.98 and a 0.05 s frame, it becomes -1.03 and wraps to -0.03. The offset
            // is written to the assigned material itself.
            vec2_TextureOffset.x -= _SpeedOfTexture * Time.deltaTime;

            if (vec2_TextureOffset.x <= -1)
                vec2_TextureOffset.x += 1;

            m_BodyMaterialToSet.mainTextureOffset = vec2_TextureOffset;
        }

        public void StartFishStreamAttack()
        {
            // The player list is read once per attack start; players added later are not targeted
            // until the next start.
            _lstAllPlayers = CombatEnitityMainManager.GetInstance().GetListOfPlayers();

            StartCoroutine(CoStartWaves());
        }

        public void StopStream()
        {
            // Stops every coroutine on this component, not only the wave loop.
            StopAllCoroutines();
        }

        IEnumerator CoStartWaves()
        {
            // The counter drops once per round however many players were targeted. With
            // _howManyToFire at 3, the loop fires the first shot and two player volleys, waiting
            // after the first two rounds only. A value of 1 or less fires only the first shot.
            int nTotalLeftToFire = _howManyToFire;
            bool bFireFirst = false;

            while (true)
            {
                WaterStreamArch currentWave = null;
                float fdurationAfterShot = 1f;

                if (bFireFirst == false)
                {
                    // fire on Player
                    Vector3 vec3Target = _SabukoEntity.transform.position;
                    int nFacing = _SabukoEntity.Facing.FacingSign;
                    vec3Target.x += nFacing * _OffsetFirstStartX;

                    // Facing -1 maps to direction 1, which places the arch 2 units to -x with
                    // rotation 180. Facing 1 maps to direction 0, which places it 2 units to +x
                    // with rotation 0. Any other facing value passes through unchanged.
                    int nDirection = nFacing;
                    if (nFacing == -1)
                        nDirection = 1;
                    else if (nFacing == 1)
                        nDirection = 0;

                    currentWave = SummonWave(vec3Target, 0, nDirection, _FirstShotDelayStart);

                    bFireFirst = true;
                    fdurationAfterShot = _AfterFirstShotDelayStart;
                }
                else
                {
                    // Each non-null player gets its own arch, placed on target with direction 0. A
                    // player is skipped when the pool has no free arch.
                    foreach (var player in _lstAllPlayers)
                    {
                        if (player != null)
                        {
                            currentWave = SummonWave(player.transform.position, 0, 0, _AfterFirstShotDelayStart);
                        }
                    }
                    fdurationAfterShot = _DurationBetweenShotStart;
                }

                nTotalLeftToFire--;
                if (nTotalLeftToFire <= 0)
                    break;

                yield return new WaitForSeconds(fdurationAfterShot);
            }
        }

        private void DebugLog(string inString)
        {
        }

        /// <summary>
        /// Returns null, and does nothing, when no arch is free. A start point below zero picks a
        /// random placement from 0 to 2, and a direction below zero picks 0 or 1 at random. A start
        /// point above 2 matches no case, so the arch starts wherever it was last placed.
        /// </summary>
        public WaterStreamArch SummonWave(Vector3 vec3Target, int inStartPoint = -1, int inDirection = -1, float fDelayStart = 1f)
        {
            WaterStreamArch waterStreamArch = GetWaterStreamArch();
            float fdefaultOffset = 2f;
            float fdefaultOffsetOnOuterEnd = 4;

            if (waterStreamArch != null)
            {
                Transform waterStreamArchTransform = waterStreamArch.transform;

                // locationType
                int nLocationType = inStartPoint;
                if (inStartPoint < 0)
                    nLocationType = Random.Range(0, 3);

                // direction
                int nDirectionType = 0;

                // targetpos
                Vector3 vec3TargetPos = vec3Target;
                // Height is flattened to 0, so every arch is placed at ground level whatever the
                // target's height.
                vec3TargetPos.y = 0;

                bool bHitLeftWall = false;
                bool bHitRightWall = false;

                // decide
                bool bHitRight = false;

                switch (nLocationType)
                {
                    // Here direction 0 means rotation 0, starting 2 units toward +x, and direction
                    // 1 means rotation 180, starting 2 units toward -x.
                    case 0: // On target
                        nDirectionType = inDirection;
                        if (nDirectionType < 0)
                            nDirectionType = Random.Range(0, 2);
                        if (nDirectionType == 0)
                        {
                            vec3TargetPos.x += fdefaultOffset;
                            waterStreamArchTransform.position = vec3TargetPos;
                            waterStreamArchTransform.rotation = Quaternion.Euler(0, 0, 0);
                            DebugLog("start on target | go right");                        
                        }
                        else
                        {
                            vec3TargetPos.x -= fdefaultOffset;
                            waterStreamArchTransform.position = vec3TargetPos;
                            waterStreamArchTransform.rotation = Quaternion.Euler(0, 180, 0);
                            DebugLog("start on target | go Left");
                        }
                        break;
                    case 1: // Over target
                            // pre-check
                        waterStreamArchTransform.position = vec3TargetPos;
                        // With walls within 2 units on both sides, the left-wall rule wins.
                        // Without walls, the direction mapping is the reverse of case 0: 0 gives
                        // rotation 180.
                        RaycastWallCheck(waterStreamArchTransform.position, fdefaultOffset, out bHitLeftWall, out bHitRightWall);
                        if (bHitLeftWall)
                            waterStreamArchTransform.rotation = Quaternion.Euler(0, 180, 0);
                        else if (bHitRightWall)
                            waterStreamArchTransform.rotation = Quaternion.Euler(0, 0, 0);
                        else
                        {
                            nDirectionType = inDirection;
                            if (nDirectionType < 0)
                                nDirectionType = Random.Range(0, 2);
                            if (nDirectionType == 0)
                            {
                                waterStreamArchTransform.rotation = Quaternion.Euler(0, 180, 0);
                            }
                            else
                            {
                                waterStreamArchTransform.rotation = Quaternion.Euler(0, 0, 0);
                            }
                        }
                        DebugLog("Go over target");

                        break;
                    case 2: // land on target
                            // precheck
                        RaycastWallCheck(vec3TargetPos, fdefaultOffsetOnOuterEnd, out bHitLeftWall, out bHitRightWall);
                        if (bHitLeftWall)
                            bHitRight = false;
                        else if (bHitRightWall)
                            bHitRight = true;
                        else
                        {
                            nDirectionType = inDirection;
                            if (nDirectionType < 0)
                                nDirectionType = Random.Range(0, 2);
                            if (nDirectionType == 0)
                                bHitRight = true;
                            else
                                bHitRight = false;
                        }

                        if (bHitRight == false)
                        {
                            vec3TargetPos.x += fdefaultOffset;
                            waterStreamArchTransform.rotation = Quaternion.Euler(0, 180, 0);

                            DebugLog("land on target | go left");                        
                        }
                        else
                        {
                            vec3TargetPos.x -= fdefaultOffset;
                            waterStreamArchTransform.rotation = Quaternion.Euler(0, 0, 0);

                            DebugLog("land on target | go right");
                        }
                        waterStreamArchTransform.position = vec3TargetPos;

                        break;
                }

                // The delay must be set before StartAttack so the arch waits that long before
                // moving.
                waterStreamArch._Duration_BeforeMoving = fDelayStart;
                waterStreamArch.StartAttack();
            }

            return waterStreamArch;
        }

        /// <summary>
        /// An arch is free when its GameObject is inactive or the component is disabled. The first
        /// free one in array order is returned.
        /// </summary>
        private WaterStreamArch GetWaterStreamArch()
        {
            for (int nI = 0; nI < _WaterStreamArch.Length; nI++)
            {
                if (!_WaterStreamArch[nI].isActiveAndEnabled)
                {
                    return _WaterStreamArch[nI];
                }
            }

            return null;
        }

        /// <summary>
        /// Casts two horizontal lines from half a unit above the point against the Default,
        /// WorldStatic and WorldPlatform layers. From (3, 0, 0) with distance 2, it tests toward
        /// (1, 0.5, 0) for left and (5, 0.5, 0) for right.
        /// </summary>
        public void RaycastWallCheck(Vector3 positionCheck, float outwardDistance, out bool bHitLeft, out bool bHitRight)
        {
            bHitLeft = false;
            bHitRight = false;
            positionCheck.y += 0.5f;

            int layerDefault = 1 << LayerMask.NameToLayer("Default");
            int layerWorldStatic = 1 << LayerMask.NameToLayer("WorldStatic");
            int layerWPlatform = 1 << LayerMask.NameToLayer("WorldPlatform");

            RaycastHit hit;

            Vector3 start = positionCheck;
            Vector3 end = positionCheck;
            end.x -= outwardDistance;

            if (Physics.Linecast(start, end, out hit, layerDefault | layerWorldStatic | layerWPlatform))
            {
                bHitLeft = true;
            }

            end = start;
            end.x += outwardDistance;
            if (Physics.Linecast(start, end, out hit, layerDefault | layerWorldStatic | layerWPlatform))
            {
                bHitRight = true;
            }
        }
    }
}
