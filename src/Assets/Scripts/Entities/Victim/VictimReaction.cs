/*
 * Decides how a combat entity reacts to a hit and keeps that hit's data for later queries.
 * DoReaction and DoReaction_Defeated store the damage info and the attacker. They pick one of the
 * hit's reaction variants from the victim's state (puppet slave, airborne or knocked down, lying,
 * standing), then call the entity's matching React method and play sounds and effects.
 * ApplyImpulse, FaceAttacker and the getters read the stored reaction afterwards, so they reflect
 * the last hit processed, and most fall back to neutral values when none is stored.
 */
using System.Collections.Generic;
using VALLARIA;
using UnityEngine;

public class VictimReaction
{
    /// <summary>
    /// When true, PlayFlippedHitVfx returns at once; the victim-side hit speck in DoReaction is not
    /// affected.
    /// </summary>
    public bool _DoNotPlayHitVFX = false;
    readonly CombatEntity _combatEntity;
    AttackReaction _attackReaction;
    DamageInfo _attackDamageInfo;
    IAttacking _attacker;

    /// <summary>
    /// Reset to 0 by DoReaction and advanced by OnUpdate, which wraps it back to 0 once it reaches
    /// 10.
    /// </summary>
    float fTimeSinceLastHit = 0;

    /// <summary>
    /// Records which reaction variant DoReaction chose; DoReaction_Defeated does not update it.
    /// </summary>
    public enum StateWhenAttack
    {
        PuppetSlave = 0
        , Air
        , LieDown
        , Stand
    };
    public StateWhenAttack _StateWhenAttack = StateWhenAttack.PuppetSlave;

    
    /// <summary>
    /// Attacker hit ids, appended on every reaction and kept until ClearHitID runs; the same id can
    /// appear more than once.
    /// </summary>
    List<int> lstAttackerHitID = new List<int>();

    /// <summary>
    /// Gates both effects in DoReaction_Defeated: the attacker's hit VFX and the reaction's speck
    /// at the victim.
    /// </summary>
    public bool bDoReaction_Defeated_PlayVFX = true;

    public VictimReaction(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }

    public AttackReaction GetAttackReaction()
    {
        return _attackReaction;
    }

    public DamageInfo GetAttackDamageInfo()
    {
        
        return _attackDamageInfo;
    }

	public void SetAttackReaction(AttackReaction inAttackReaction)
	{
		_attackReaction = inAttackReaction;
	}

    /// <summary>
    /// Returns Normal when no reaction is stored; Blownback_WallBounceHigh is reported as plain
    /// Blownback unless the caller asks for it.
    /// </summary>
    public ReactionType GetReactionType(bool bIncludeBlownbackWallBounce = false)
    {
        var reactionType = _attackReaction != null ? _attackReaction.ReactionType : ReactionType.Normal;

        if(!bIncludeBlownbackWallBounce && reactionType == ReactionType.Blownback_WallBounceHigh)
        {
            reactionType = ReactionType.Blownback;
        }

        return reactionType;
    }

    public void OverrideAttackerDamageInfo(DamageInfo inDamageInfo)
    {
        _attackDamageInfo = inDamageInfo;
    }
    
    public bool ShouldMoveWithAttacker()
    {
        // True only for a stored reaction whose push impulse is effectively zero.
        return _attackReaction != null && _attackReaction.PushImpulse.magnitude <= float.Epsilon;
    }

    /// <summary>
    /// Turns the stored push into velocity. X is applied against the victim's facing: a victim
    /// facing right (FacingSign +1) pushed with x = 5 gets velocity x = -5.
    /// </summary>
    public void ApplyImpulse()
    {
        if (_attackReaction == null)
        {
            return;
        }

        float pushImpulse = _attackReaction.PushImpulse.x;
        // Entities whose class name contains this text are stopped instead of pushed.
        if (_combatEntity.ClassName.Contains("ZombieSchoolBoy"))
        {
            _combatEntity.EntityPhysics.Velocity = Vector3.zero;
        }
        else
        {
            // An upward push also clears IsGrounded before the velocity is set.
            if (_attackReaction.PushImpulse.y > 0)
            {
                _combatEntity.IsGrounded = false;
            }
            _combatEntity.EntityPhysics.Velocity = new Vector3(pushImpulse * -_combatEntity.Facing.FacingSign, _attackReaction.PushImpulse.y, 0);
        }

        // Slammed overrides any velocity set above with zero.
        if (_attackReaction.ReactionType == ReactionType.Slammed)
        {
            _combatEntity.EntityPhysics.Velocity = Vector3.zero;
        }

        // Caps horizontal speed at the push strength, e.g. 5 for a push x of -5; a zero push
        // leaves MaxSpeedX as it was.
        if (Mathf.Abs(_attackReaction.PushImpulse.x) > float.Epsilon)
        {
            _combatEntity.EntityPhysics.MaxSpeedX = Mathf.Abs(_attackReaction.PushImpulse.x);
        }
    }

	public Vector2 PushImpulse()
	{
		return _attackReaction != null ? _attackReaction.PushImpulse : Vector2.zero;
	}

	public float GravityScale()
	{
		return _attackReaction != null ? _attackReaction.GravityScale : 1;
	}

    public float HorizontalDrag()
    {
        // -1 is returned when no reaction is stored, while GravityScale falls back to 1.
        return _attackReaction != null ? _attackReaction.HorizontalDrag : -1;
    }

    public bool ForcedFacing()
	{
		return _attackReaction != null && _attackReaction.ForceFacing;
	}

	public bool FlippedForcedFacing()
	{
		return _attackReaction != null && _attackReaction.ForceFacing && _attackReaction.FlippedFacing;
	}

    /// <summary>
    /// Requires a stored _attackReaction, because its FacingTargetObject is read before any null
    /// check. With no attacker the method returns even if a facing target is set. The target is the
    /// reaction's FacingTargetObject when present, otherwise the attacker's own transform.
    /// </summary>
    public void FaceAttacker(bool inverse = false)
    {
        if (_attackReaction.FacingTargetObject == null && _attacker == null)
        {
            // Nothing to do here
            return;
        }

        if (_attacker == null)
        {
            return;
        }

        Transform targetTransform = null;
        if (_attackReaction.FacingTargetObject != null)
        {
            targetTransform = _attackReaction.FacingTargetObject.transform;
        }
        else
        {
            // The cast uses Unity's overloaded equality, so a destroyed attacker object also ends
            // the method here.
            if (((MonoBehaviour)_attacker) != null)
            {
                targetTransform = ((MonoBehaviour)_attacker).transform;
            }
            else
            {
                return;
            }
        }

        bool shouldDoDefault = true;
        Weapon weapon = _attacker as Weapon;
        Vector3 velocity;
        // A weapon that saved its velocity on impact takes priority over the position rule. The
        // victim turns against the weapon's travel, e.g. a weapon moving right (x > 0) makes the
        // victim face left.
        if (weapon != null && weapon.TestSavedVelocityOnHitSomething(out velocity))
        {
            if (velocity.x > 0)
            {
                _combatEntity.Facing.FaceLeft();
            }
            else
            {
                _combatEntity.Facing.FaceRight();
            }

            shouldDoDefault = false;
        }

        if (shouldDoDefault)
        {
            if (!inverse)
            {
                // Facing sign is derived from the target's x and the victim's x; inverse negates
                // it to turn the victim away.
                _combatEntity.Facing.SetFacingFromSign(Facing.GetFacingSign(targetTransform.position.x, _combatEntity.transform.position.x));
            }
            else
            {
                _combatEntity.Facing.SetFacingFromSign(-Facing.GetFacingSign(targetTransform.position.x, _combatEntity.transform.position.x));
            }
        }
    }

    /// <summary>
    /// Defeated variant of DoReaction. It plays no audio, does not reset the hit timer or set
    /// _StateWhenAttack, and does not null-check the attacker. A standing victim receives the
    /// in-air reaction rather than the stand reaction.
    /// </summary>
    public void DoReaction_Defeated(DamageInfo damageInfo)
	{
	    _attacker = damageInfo.Attacker;
        _attackDamageInfo = damageInfo;

        SetHitId(_attacker.HitId);
        
        if (_combatEntity.Puppet.IsSlave)
		{
			_attackReaction = damageInfo.InPuppetReaction;
        }
		else if (!_combatEntity.IsGrounded)
		{
			_attackReaction = damageInfo.InAirReaction;
            _attackReaction.MakeSureInAirReactionIsKBSW();
        }
		else if (_combatEntity.IsLying)
		{
			_attackReaction = damageInfo.GroundedReaction;
        }
        else 
		{
			_attackReaction = damageInfo.InAirReaction;
            _attackReaction.MakeSureInAirReactionIsKBSW();
        }
        
		switch (_attackReaction.ReactionType)
		{
			// Heldhit and every unlisted type fall back to knockdown; only the Blownback types and
			// Groundhit get their own reaction here.
			case ReactionType.Knockdown: _combatEntity.ReactKnockdown(); break;
            
            case ReactionType.Blownback:
            case ReactionType.Blownback_WallBounceHigh:
                _combatEntity.ReactBlownback();
                break;
                
			case ReactionType.Groundhit: _combatEntity.ReactGroundhit(); break;
			case ReactionType.Heldhit: _combatEntity.ReactKnockdown(); break;

            default: _combatEntity.ReactKnockdown(); break;
        }
        

        if (bDoReaction_Defeated_PlayVFX)
        {
            if (damageInfo.Attacker.HitVfx() != null)
            {
                PlayFlippedHitVfx();
            }

            // Unlike DoReaction, no attacker override of the victim speck is consulted here.
            if (_attackReaction.VFXPlayAtVictim != null)
            {
                quaveLia.VfxManager.Get.PlayInWorld(_attackReaction.VFXPlayAtVictim, quaveLia.VfxManager.Flags.None, _combatEntity.transform.position, true, _combatEntity.CharacterSprite, -10);
            }
        }
	}

    public void OnUpdate(float fTimeDelta)
    {
        fTimeSinceLastHit += fTimeDelta;

        if (fTimeSinceLastHit >= 10.0f)
        {
            fTimeSinceLastHit = 0.0f;
        }
    }

    /// <summary>
    /// Three paths: an attacker present (full state-based reaction), an attacker of one of the
    /// listed projectile types (fixed knockdown), or otherwise a large hit sound with a plain
    /// get-hit reaction. playAudio and playHitspeck only affect the first path.
    /// </summary>
    public void DoReaction(DamageInfo damageInfo, bool playAudio = true, bool playHitspeck = true)
	{
        fTimeSinceLastHit = 0;
        
        _attacker = damageInfo.Attacker;
        _attackDamageInfo = damageInfo;

        if (_attacker != null)
        {
            SetHitId(_attacker.HitId);

            if (_combatEntity.Puppet.IsSlave)
            {
                _attackReaction = damageInfo.InPuppetReaction;
                _StateWhenAttack = StateWhenAttack.PuppetSlave;
            }
            else if (!_combatEntity.IsGrounded || _combatEntity.InKnockdown)
            {
                _attackReaction = damageInfo.InAirReaction;
                _StateWhenAttack = StateWhenAttack.Air;
                _attackReaction.MakeSureInAirReactionIsKBSW(); 
            }
            else if (_combatEntity.IsLying || _combatEntity.Fsm.IsCurrentState<PlayerDeathLie_Down>())
            {
                _attackReaction = damageInfo.GroundedReaction;
                _StateWhenAttack = StateWhenAttack.LieDown;
            }
            else
            {
                _attackReaction = damageInfo.StandReaction;
                _StateWhenAttack = StateWhenAttack.Stand;
            }

            // Hits flagged DoNotCauseDominoEffect stop this victim from spreading knockdown.
            _combatEntity.CanCauseKnockdownDomino = !_attackDamageInfo.DoNotCauseDominoEffect;

            switch (_attackReaction.ReactionType)
            {
                case ReactionType.Knockdown:
                    {
                        if (playAudio)
                        {
                            // PlayHitSfx prefers the reaction's own HitSFX over this default.
                            PlayHitSfx(_combatEntity.GetHitKnockdownSfx);
                            RCGAudio.instance.PlayOneShot(_combatEntity.VOSfx_KnockdownStart, _combatEntity.transform.position);
                        }
                        _combatEntity.ReactKnockdown();
                        break;
                    }
                case ReactionType.Blownback:
                case ReactionType.Blownback_WallBounceHigh:
                    {
                        if (playAudio)
                        {
                            PlayHitSfx(_combatEntity.GetHitBlownbackSfx);
                            RCGAudio.instance.PlayOneShot(_combatEntity.VOSfx_BlownBack, _combatEntity.transform.position);
                        }
                        _combatEntity.ReactBlownback();
                        break;
                    }
                case ReactionType.Groundhit:
                    {
                        if (playAudio)
                        {
                            PlayHitSfx(_combatEntity.GetHitLargeSfx);
                            RCGAudio.instance.PlayOneShot(_combatEntity.VOSfx_GroundHit, _combatEntity.transform.position);
                        }
                        _combatEntity.ReactGroundhit();
                        break;
                    }
                case ReactionType.Heldhit:
                    {
                        // Heldhit plays only the impact sound, with no voice line.
                        if (playAudio)
                        {
                            PlayHitSfx(_combatEntity.GetHitLargeSfx);
                        }
                        _combatEntity.ReactHeldhit();
                        break;
                    }
                default:
                    {
                        // Normal, Medium and Heavy map to small, medium and large sounds; any
                        // other type not handled above keeps the small one.
                        string sfx = _combatEntity.GetHitSmallSfx;
                        switch (_attackReaction.ReactionType)
                        {
                            case ReactionType.Normal: sfx = _combatEntity.GetHitSmallSfx; break;
                            case ReactionType.Medium: sfx = _combatEntity.GetHitMedSfx; break;
                            case ReactionType.Heavy: sfx = _combatEntity.GetHitLargeSfx; break;
                        }

                        if (playAudio)
                        {
                            PlayHitSfx(sfx);
                            RCGAudio.instance.PlayOneShot(_combatEntity.VOSfx_GetHit, _combatEntity.transform.position);
                        }
                        _combatEntity.ReactGetHit();
                        break;
                    }
            }

            if (playHitspeck)
            {
                if (_attacker.HitVfx() != null)
                {
                    PlayFlippedHitVfx();
                }

                GameObject victimHitSpeck = _attackReaction.VFXPlayAtVictim;

                // An attacking CombatEntity may supply an override speck that replaces the
                // reaction's own.
                if (_attacker is CombatEntity)
                {
                    CombatEntity atackingEntity = (CombatEntity)_attacker;
                    GameObject ovVictimHitSpeck = atackingEntity.GetVFX_HitSpeckAtVictim_Override();
                    if (ovVictimHitSpeck != null)
                        victimHitSpeck = ovVictimHitSpeck;
                }

                if (victimHitSpeck != null)
                {
                    quaveLia.VfxManager.Get.PlayInWorld(victimHitSpeck, quaveLia.VfxManager.Flags.None, _combatEntity.transform.position, true, _combatEntity.CharacterSprite, -10);
                }
            }
        }
        else if (damageInfo.Attacker is BulletProjectiles
            || damageInfo.Attacker is NeedleStich_NeedleAttack
            || damageInfo.Attacker is NeedleStich_TreadAttack)
        {
            // A fixed knockdown is built so that ApplyImpulse and the getters have data: push x of
            // 5, gravity scale 5 and forced facing.
            _attackReaction = new AttackReaction();

            _attackReaction.ReactionType = ReactionType.Knockdown;
            _attackReaction.PushImpulse = new Vector2(5, 0);
            _attackReaction.GravityScale = 5;
            _attackReaction.ForceFacing = true;

            _combatEntity.ReactKnockdown();

            string sfx = _combatEntity.GetHitLargeSfx;
            PlayHitSfx(sfx);
        }
		else
		{
			PlayHitSfx(_combatEntity.GetHitLargeSfx);
            _combatEntity.ReactGetHit();
        }
    }

    public bool HasBeenHitByAttackerMoveId(int id)
    {
        // Lets callers check whether a move id has already landed on this victim, so the same move
        // is not applied twice.
        return lstAttackerHitID.Contains(id);
    }

    public void SetHitId(int id)
    {
        lstAttackerHitID.Add(id);
    }

    public List<int> GetListHitID()
    {
        // Returns the list itself, so changes made by a caller also change what
        // HasBeenHitByAttackerMoveId sees.
        return lstAttackerHitID;
    }

    public void ClearHitID()
    {
        lstAttackerHitID.Clear();
    }

    /// <summary>
    /// Picks the hit effect to play at the last hit position. A dying player lying down gets a
    /// dying speck instead. A player's HeavyObjectSwing that is carrying this very victim as an
    /// enemy-body weapon plays nothing. Requires _attacker to be set.
    /// </summary>
    void PlayFlippedHitVfx()
	{
        if (_DoNotPlayHitVFX)
            return;

        CombatEntity attackingEntity = _attacker as CombatEntity;
		GameObject hitVFX = _attacker.HitVfx();
        bool bIsDying = false;
        bool bSkip = false;
        {
            Player player = _combatEntity as Player;
            if (player != null)
            {
                if (player.PlayerDeath.IsDying() && player.Fsm.IsCurrentState<PlayerDeathLie_Down>())
                {
                    GameObject vfx = player.PlayerDying_GetHitSpack();
                    if (vfx != null)
                    {
                        hitVFX = vfx;
                        bIsDying = true;
                    }
                }
            }
        }
    
        if (attackingEntity is Player)
        {
            Player player = attackingEntity as Player;
            if (player.CurrentMove != null && !string.IsNullOrEmpty(player.CurrentMove.name) && player.CurrentMove.name.Contains("HeavyObjectSwing"))
            {
                if (player.IsCarryingPickupObject())
                {
                    PickupObject obj = player.PickupObject;
                    if (obj != null)
                    {
                        if (obj is Weapon_EnemyBody)
                        {
                            Weapon_EnemyBody weapon = obj as Weapon_EnemyBody;
                            CombatEntity holdingEntity = weapon.CombatEntity_TheWeapon;
                            if (this._combatEntity == holdingEntity)
                            {
                                bSkip = true;
                            }
                        }
                    }
                }
            }
        }

        // This replacement is checked after the dying speck, so it also overrides that one.
        VFX_ReplaceHitspek vfxReplaceHitSpack = _attacker.GetGameObject().GetComponent<VFX_ReplaceHitspek>();
        if(vfxReplaceHitSpack != null && vfxReplaceHitSpack._VfxToPlay != null)
        {
            hitVFX = vfxReplaceHitSpack._VfxToPlay;
        }

        Vector3 pos = _combatEntity.LastHitPosition.Get();

        if(bSkip)
        {
            return;
        }

        quaveLia.VfxObject vfxObject = quaveLia.VfxManager.Get.PlayInWorld(hitVFX, quaveLia.VfxManager.Flags.None, pos, true, _combatEntity.CharacterSprite, 0);

        // The dying speck gets a sort proxy tied to the victim's sprite.
        if(bIsDying)
        {
            VfxHelper.SetSortProxy(vfxObject, 0, _combatEntity.CharacterSprite.gameObject, -15);
        }
		// Mirrors the particle system to match the attacker's facing: identity for a positive
		// sign, otherwise a 180 degree turn around Y. Non-entity attackers keep the default
		// rotation.
		if (attackingEntity != null)
		{
			if (attackingEntity.Facing.FacingSign > 0)
			{
				vfxObject.Vfx.GetComponentInChildren<ParticleSystem>().transform.localRotation = Quaternion.identity;
			}
			else
			{
				vfxObject.Vfx.GetComponentInChildren<ParticleSystem>().transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
			}
		}
    }

	private void PlayHitSfx(string defaultSfx)
	{
		if (_attackReaction != null)
		{
			// An empty HitSFX on the reaction falls back to the default, and an empty result plays
			// nothing.
			string sfx = !string.IsNullOrEmpty(_attackReaction.HitSFX) ? _attackReaction.HitSFX : defaultSfx;
			if (!string.IsNullOrEmpty(sfx))
			{
				RCGAudio.instance.PlayOneShot(sfx, _combatEntity.transform.position);
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(defaultSfx))
			{
				RCGAudio.instance.PlayOneShot(defaultSfx, _combatEntity.transform.position);
			}
		}
	}

    /// <summary>
    /// Returns false for null damage info and true while dodging. Otherwise it selects a reaction
    /// variant by the same state rules as DoReaction, without the death lie-down check, and reports
    /// a whiff when that variant's type is Whiff.
    /// </summary>
    public bool WhiffCheck(DamageInfo damageInfo)
    {
        if (damageInfo == null)
        {
            return false;
        }

        if (_combatEntity.IsDodging)
        {
            return true;
        }

        AttackReaction attackReaction = damageInfo.StandReaction;
        if (_combatEntity.Puppet.IsSlave)
        {
            attackReaction = damageInfo.InPuppetReaction;
        }
        else if (!_combatEntity.IsGrounded || _combatEntity.InKnockdown)
        {
            attackReaction = damageInfo.InAirReaction;
        }
        else if (_combatEntity.IsLying)
        {
            attackReaction = damageInfo.GroundedReaction;
            // A lying victim also counts as missed by Normal, Medium and Heavy reactions, so only
            // stronger types connect on the ground.
            switch (attackReaction.ReactionType)
            {
                case ReactionType.Normal:
                case ReactionType.Medium:
                case ReactionType.Heavy:
                    return true;
            }
        }
        else if (_combatEntity.Puppet.IsSlave)
        {
            attackReaction = damageInfo.InPuppetReaction;
        }

        return (attackReaction.ReactionType == ReactionType.Whiff);
    }
}
