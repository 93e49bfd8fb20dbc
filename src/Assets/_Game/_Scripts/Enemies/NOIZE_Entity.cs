/*
 * Boss combat entity whose damage can be switched off, and which forwards each hit reaction to a
 * NOIZE_Controller on the same object. Awake builds the full set of combat helpers, registers with
 * the main entity manager, then caches the controller that the React methods report to.
 * HealthBelowChange sets a phase-change flag that makes ValidateHit reject every hit. Animation
 * events play the phase-change audio and run a sweep that kills every other enemy-team entity in
 * the scene.
 */
using System.Collections.Generic;
using FMOD.Studio;
using NaughtyAttributes;
using RalleLio;
using UnityEngine;

namespace VALLARIA
{
    public class NOIZE_Entity : BossBaseEntity
    {
        /// <summary>
        /// When false, both DamageEvent and ValidateHit refuse hits, so the boss takes no damage.
        /// </summary>
        public bool CanBeDamaged = false;

        [BoxGroup("NOIZEEntity Kill all enemies")]
        public DamageInfo _DamageInfoToEnemies; // To enemies

        /// <summary>
        /// Set by HealthBelowChange; while true, ValidateHit rejects every hit. Nothing in this
        /// class clears it.
        /// </summary>
        [HideInInspector]
        public bool m_ChangingPhase;

        private NOIZE_Controller _NOIZE_Controller;

        public override void DamageEvent(DamageInfo damageInfo)
        {
            if (!CanBeDamaged) return;

            base.DamageEvent(damageInfo);
        }

        public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
        {
            if (!CanBeDamaged || m_ChangingPhase) return false;
            
            return base.ValidateHit(attackCollider, defenseCollider, attacker, damagerable);
        }

        protected override void Awake()
        {
            base.Awake();
            Facing = new Facing(gameObject);
            Sprites = new Sprites(gameObject);
            InitSprites();
            Rigidbody = GetComponent<Rigidbody>();
            Animator = GetComponent<Animator>();
            Collider = GetComponent<Collider>();
            CollisionShape = GetComponent<CollisionShape>();
            Team = GetComponent<Team>();
            AnimMover = new AnimMover(AnimMoverTag);
            PauseOnHit = new PauseOnHit(this);
            MoveOnHit = new CombatMoveOnHit(this);
            ZAttackTrack.Init(this);
            Stun.SetCombatEntity(this);
            HitTrack = new HitTrack(this);
            BufferedMove = new BufferedMove(this);
            GroundCheck = new GroundCheck(this);
            ZNavLock = new ZNavLock(this);
            Climb = new Climb(this);
            Puppet = new Puppet();
            NavigationBreakout = new NavigationBreakout(this);
            SideCollision = new SideCollision(this);
            GroundReactionTracker = new GroundReactionTracker(this);
            LastHitPosition = new LastHitPosition();
            VictimReaction = new VictimReaction(this);

            AnimBreakoutEnabled = true;
            Stamina = StartingStamina;
            ArmorHitPoint_DuringAnimation = 0;
            ArmorHitPoint_Overall = 0;
            mAnimatorSwap = GetComponent<AnimatorControllerSwap>();

            CombatEnitityMainManager.GetInstance(true).AddReference(this);

            // Cached for the React methods. The knockdown, blownback, groundhit and heldhit paths
            // skip the call when no controller is present.
            _NOIZE_Controller = GetComponent<NOIZE_Controller>();
        }
        /// <summary>
        /// Empty override, so requests to change into the attack state do nothing for this entity.
        /// </summary>
        protected override void ChangeToAttackState() { }
        public override void ReactGetHit()
        {
            // Every React method calls CheckForHealthChange before reporting the reaction, so a
            // health threshold crossed by this hit is checked first. Here the reaction type comes
            // from VictimReaction, then the state switches to EnemyGetHit before the base
            // behaviour runs.
            CheckForHealthChange();

            var reaction = VictimReaction.GetReactionType(false);

            _NOIZE_Controller.HitReaction(reaction);
            
            ChangeState<EnemyGetHit>();
            base.ReactGetHit();
        }

        public override void ReactKnockdown()
        {
            CheckForHealthChange();
            if (_NOIZE_Controller)
                _NOIZE_Controller.HitReaction(ReactionType.Knockdown);
        }

        public override void ReactBlownback()
        {
            CheckForHealthChange();
            if (_NOIZE_Controller)
                _NOIZE_Controller.HitReaction(ReactionType.Blownback);
        }

        public override void ReactGroundhit()
        {
            CheckForHealthChange();
            if (_NOIZE_Controller)
                _NOIZE_Controller.HitReaction(ReactionType.Groundhit);
        }

        public override void ReactHeldhit()
        {
            CheckForHealthChange();
            if (_NOIZE_Controller)
                _NOIZE_Controller.HitReaction(ReactionType.Heldhit);
        }

        /// <summary>
        /// Returning false turns off wall bounces for this boss.
        /// </summary>
        protected override bool CanWallBounce()
        {
            return false;
        }
        
        // Called by the ANIMATOR
        public void _ANIMATION_FormChange_AttackPlayerAndEnemies()
        {
            // Sets the attacker so each DeathEvent below receives this boss as the source.
            _DamageInfoToEnemies.Attacker = this;
            CombatEntity[] combatEntities = FindObjectsOfType<CombatEntity>();
            List<CombatEntity> combatEntitiesList = new List<CombatEntity>(combatEntities);

            // Keeps only other entities whose team type is Enemy. Entities without a Team are
            // dropped before TeamType is read.
            combatEntitiesList.RemoveAll(o => o == this || o.Team == null || o.Team.TeamType != TeamType.Enemy);
            
            for (int iDX = 0; iDX < combatEntitiesList.Count; iDX++)
            {
                if (combatEntitiesList[iDX] == this) continue;
                
                var entity = combatEntitiesList[iDX];
                
                // Entities with stamina of zero or less are skipped, so DeathEvent is not sent to
                // them again.
                if (entity.Stamina <= 0) continue;
                
                // Stamina is forced far below zero before DeathEvent, so the check above skips
                // this entity on any later sweep.
                entity.Stamina = -1000;
                
                entity.DeathEvent(_DamageInfoToEnemies);
            }
        }

        protected override void HealthBelowChange()
        {
            base.HealthBelowChange();
            // Set after the base handling; from here on ValidateHit rejects hits.
            m_ChangingPhase = true;
        }

        public void _ANIMATION_PlayPhaseChangAudio()
        {
            // Animation event that plays the phase-change audio for the current m_HealthPhase.
            PlayPhaseChangeAudio(m_HealthPhase);
        }
    }
}
