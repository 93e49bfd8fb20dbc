/*
 * Keeps one persistent manager that summons assist allies for a player and looks up their summon
 * data. The Instance getter instantiates a prefab from Resources when no instance exists; the new
 * copy's Awake registers itself, and any later duplicate destroys its own GameObject. Awake also
 * builds a small pool of QuadraticSpline components: GetSpline hands one out by enabling it, and
 * ReturnSpline frees it. SummonAssistAttack clones the matching summon prefab, places it off
 * camera on the side the player faces away from, moves it to the player's team and sends it into
 * the jump-in state.
 */
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA {
    public class RecruitAndAssistManager : MonoBehaviour
    {
        [System.Serializable]
        public class VariantInfo
        {
            public CharacterVariationTypes           VariantType;
            public Sprite       Character;
            public string       VariationName;
            public string       DescriptionLocKey;
        }

        [System.Serializable]
        public class SummonInfo
        {
            public CombatEnitityMainManager.EnemyClassType mEnemyType;
            public GameObject mWhomToSummon;
            public Vector3 mWhereToSummonRelativeToPlayer;
            public float mCoolDownDuration = 10.0f;
            public Sprite   mPortrait;
            public VariantInfo[] Variants;
        }
        /// <summary>
        /// Set only by Awake; Instance relies on Awake running during Instantiate, which holds when
        /// the prefab is active.
        /// </summary>
        static RecruitAndAssistManager _instance;
        public static RecruitAndAssistManager Instance
        {
            get
            {
                if(_instance == null)
                {
                    GameObject go = Resources.Load("Prefab/RecruitAndAssistManager") as GameObject;
                    // The return value is discarded, because the clone's Awake is what fills
                    // _instance for the return below.
                    GameObject.Instantiate(go);
                }
                return _instance;
            }
        }
        [BoxGroup("Summon Info")]
        public SummonInfo[]             mAllSummonInfo;


        [BoxGroup("Curve JumpIn")]
        public float _JumpIn_Duration = 0.5f;

        [BoxGroup("Curve JumpIn")]
        public float _JumpIn_HeightMax = 2.5f;

        [BoxGroup("Jumpin Spline")]
        [SerializeField]
        int _InitSplines = 2;

        /// <summary>
        /// Sized by _InitSplines in Awake; with the default of 2, at most two splines can be handed
        /// out at once.
        /// </summary>
        QuadraticSpline[] _allSpline;

        public void Awake()
        {
            if(_instance != null && _instance != this)
            {
                // Destroys the whole duplicate GameObject, so the registered instance remains the
                // only one.
                GameObject.Destroy(this.gameObject);
            }
            else
            {
                // Deactivating first delays the Awake of the splines added below until they are
                // named and given two points; because they are disabled by then, reactivation runs
                // no OnEnable for them.
                gameObject.SetActive(false);
                _instance = this;

                _allSpline = new QuadraticSpline[_InitSplines];
                
                for(int i = 0; i < _allSpline.Length; i++)
                {
                    _allSpline[i] = gameObject.AddComponent<QuadraticSpline>();
                    _allSpline[i]._splineName = "RecruitAndAssistSpline_" + i;
                    _allSpline[i].enabled = false;
                    _allSpline[i].AddSplinePoint(new QuadraticSplinePoint());
                    _allSpline[i].AddSplinePoint(new QuadraticSplinePoint());
                }                
                
                gameObject.SetActive(true);

                // Keeps the manager and its spline pool across scene loads.
                DontDestroyOnLoad(_instance.gameObject);
            }
        }


        public EnemyEnitity SummonAssistAttack(PlayerRecruit inPlayerRecruit, CombatEnitityMainManager.EnemyClassType whoToSummon)
        {
            SummonInfo chosenInfo = null;
            // The first entry with a matching type wins; GetSummonInfo uses the same rule.
            for(int i = 0; i < mAllSummonInfo.Length; i++)
            {
                if(mAllSummonInfo[i].mEnemyType == whoToSummon)
                {
                    chosenInfo = mAllSummonInfo[i];
                    break;
                }
            }

            if(chosenInfo == null)
            {
                Debug.LogError("Cannot find who to summon");
                return null;
            }
            
            GameObject go = GameObject.Instantiate(chosenInfo.mWhomToSummon);
            EnemyEnitity goEnt = go.GetComponent<EnemyEnitity>();
            goEnt._ValueOfCoinsDropped = 0;
            if(!goEnt.gameObject.activeSelf)
            {
                goEnt.gameObject.SetActive(true);
            }
            goEnt._LastActCompleted = inPlayerRecruit.mLastCompletedAct;
            // The ally copies the player's facing sign.
            int nFacingSign = inPlayerRecruit._Player.Facing.FacingSign;

            goEnt._AlwaysFaceTarget = false;
            goEnt.Facing.SetFacingFromSign(nFacingSign);

            Vector3 pos = inPlayerRecruit._Player.transform.position;
            Transform cameraTransform = Singleton< GameplayCamera >.instance.GetCameraTransform( false );
            // Places the ally 9 units from the camera's x on the side behind the player: camera x
            // 20 facing right gives x 11, facing left gives 29. Its y and z stay those of the
            // player.
            if(nFacingSign >= 1)
            {
                pos.x = cameraTransform.position.x - 9.0f;
            }
            else
            {
                pos.x = cameraTransform.position.x + 9.0f;
            }
    
            goEnt.transform.position = pos;

            // Moves the clone onto the player's team.
            CombatEnitityMainManager.GetInstance().SwitchTeamReference(goEnt, inPlayerRecruit._Player.Team.TeamType);

            // Searches inactive children too; both the controller and its collider are disabled on
            // the summoned ally.
            Weapon_EnemyBody_Controller weaponController = goEnt.GetComponentInChildren<Weapon_EnemyBody_Controller>(true);
            if(weaponController != null)
            {
                weaponController.enabled = false;
                Collider col = weaponController.GetComponent<Collider>();
                if(col != null)
                {
                    col.enabled = false;
                }
            }

            goEnt.SetAsRecruitAssistAttack(inPlayerRecruit);
            goEnt.DisableAirControl();
            goEnt.DisableGroundControl();
            // Control and gravity are switched off before the ally enters the jump-in state.
            goEnt.EntityPhysics.ApplyGravity = false;
            goEnt.ChangeState<VALLARIA.Enemy_Assist_Jumpin>(99999);
            goEnt._DifficultyType = inPlayerRecruit.Data._DifficaltyType;
            // A recruit with no variation falls back to Variation1.
            if (inPlayerRecruit.Data._CharacterVariationTypes != CharacterVariationTypes.None)
                goEnt.Variations.SetVariation(inPlayerRecruit.Data._CharacterVariationTypes);
            else
                goEnt.Variations.SetVariation(CharacterVariationTypes.Variation1);
            return goEnt;
        }

        public SummonInfo GetSummonInfo( CombatEnitityMainManager.EnemyClassType whoToSummon )
        {
            int l_numSummonTypes = mAllSummonInfo.Length;
            for(int i = 0; i < l_numSummonTypes; i++)
            {
                SummonInfo mySummon = mAllSummonInfo[i];
                if(mySummon.mEnemyType == whoToSummon)
                {
                    return mySummon;
                }
            }
            return null;
        }
        public VariantInfo[] GetSummonVariants( CombatEnitityMainManager.EnemyClassType _enemyType )
        {
            SummonInfo mySummon = GetSummonInfo( _enemyType );
            if ( mySummon != null )
                return mySummon.Variants;
            
            return null;
        }
        public VariantInfo GetVariant( CombatEnitityMainManager.EnemyClassType _enemyType, CharacterVariationTypes _variantType )
        {
            SummonInfo 
            mySummon = GetSummonInfo( _enemyType );
            if ( mySummon != null
            && mySummon.Variants != null )
            {
                // None and Default both map to the first listed variant; any other type returns
                // the first exact match, or null.
                if( _variantType == CharacterVariationTypes.None
               || _variantType == CharacterVariationTypes.Default )
                    return mySummon.Variants[0];
                else
                for ( int j = 0; j < mySummon.Variants.Length; j++ )
                {
                    if ( mySummon.Variants[j].VariantType == _variantType )
                        return mySummon.Variants[j];
                }
            }
            
            return null;
        }
        /// <summary>
        /// Hands out the first disabled spline after enabling it, and returns null when every
        /// pooled spline is in use.
        /// </summary>
        public QuadraticSpline GetSpline()
        {
            for(int i = 0; i < _allSpline.Length; i++)
            {
                if(_allSpline[i].enabled == false)
                {
                    _allSpline[i].enabled = true;
                    return _allSpline[i];   
                }
            }

            return null;   
        }
        public void ReturnSpline(QuadraticSpline inSpline)
        {
            // Disabling the spline is all it takes to make it available to the next GetSpline
            // call.
            inSpline.enabled = false;
        }
    }
}
