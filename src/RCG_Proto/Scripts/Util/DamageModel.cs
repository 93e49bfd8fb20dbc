/*
 * Describes one hit as a serializable, inspector-editable payload: damage and stun amounts, flags
 * that change how the hit lands, and four reaction presets for different target states. Get stamps
 * an attacker onto this same instance and returns it, so one asset-held DamageInfo can be reused
 * across hits. Clone builds a separate DamageInfo carrying every field, and calls Copy on each
 * reaction preset. Use Clone when per-hit edits must not touch the shared object.
 */
using System;
using NaughtyAttributes;
using VALLARIA;
using UnityEngine;

[Serializable]
public class DamageInfo
{
    [BoxGroup("Damage")]
    public bool ForceStun;

    [BoxGroup("Damage")]
    public bool DoNotCauseDominoEffect;

    [BoxGroup("Damage")]
    public bool DoNotHurtPlayerInHitState;
    
    [BoxGroup("Damage")]
    public int DamageAmount = 10;

    [BoxGroup("Damage")]
    public float StunAmount = 10.0f;

    [BoxGroup("Damage")]
    [Tooltip("This move is to revive the player")] public bool _ToRevivePlayer;

    /// <summary>
    /// Defaults to -1.
    /// </summary>
    [BoxGroup("Damage")]
    public int _DamageAmountOverrideIndex = -1;

    /// <summary>
    /// All four presets start with zero push and a gravity scale of 5. They differ only in reaction
    /// type and in whether facing is forced: stand and in-air force it, while grounded and puppet
    /// do not.
    /// </summary>
    [BoxGroup("Attack Reactions")]
    public AttackReaction StandReaction = new AttackReaction()
    {
        ReactionType = ReactionType.Normal,
        PushImpulse = new Vector2(0, 0),
        GravityScale = 5.0f,
        ForceFacing = true
    };

    [BoxGroup("Attack Reactions")]
    public AttackReaction InAirReaction = new AttackReaction()
    {
        ReactionType = ReactionType.Knockdown,
        PushImpulse = new Vector2(0, 0),
        GravityScale = 5.0f,
        ForceFacing = true
    };

    [BoxGroup("Attack Reactions")]
    public AttackReaction GroundedReaction = new AttackReaction()
    {
        ReactionType = ReactionType.Groundhit,
        PushImpulse = new Vector2(0, 0),
        GravityScale = 5.0f,
        ForceFacing = false
    };

    [BoxGroup("Attack Reactions")]
    public AttackReaction InPuppetReaction = new AttackReaction()
    {
        ReactionType = ReactionType.Normal,
        PushImpulse = new Vector2(0, 0),
        GravityScale = 5.0f,
        ForceFacing = false
    };

    /// <summary>
    /// Field initializers run before this body, so the reaction presets and flags keep their
    /// defaults and only attacker, damage and stun are set here. Stun defaults to 0 in this
    /// constructor, unlike the 10 in the field initializer.
    /// </summary>
    public DamageInfo(IAttacking attacker, int damageAmount, float stunAmount = 0f)
    {
        Attacker = attacker;
        DamageAmount = damageAmount;
        StunAmount = stunAmount;
    }

    public IAttacking Attacker { get; set; }

    /// <summary>
    /// Mutates and returns this instance rather than a new one. Two hits sharing one DamageInfo
    /// therefore see whichever attacker was set last.
    /// </summary>
    public DamageInfo Get(IAttacking attacker)
    {
        Attacker = attacker;
        return this;
    }

    /// <summary>
    /// The constructor carries attacker, damage and stun; the object initializer then sets the five
    /// remaining flag and index fields and runs Copy on each reaction preset.
    /// </summary>
    public DamageInfo Clone()
    {
        return new DamageInfo(Attacker, DamageAmount, StunAmount)
        {
            ForceStun = ForceStun,
            DoNotHurtPlayerInHitState = DoNotHurtPlayerInHitState,
            _ToRevivePlayer = _ToRevivePlayer,
            _DamageAmountOverrideIndex = _DamageAmountOverrideIndex,
            DoNotCauseDominoEffect = DoNotCauseDominoEffect,
            StandReaction = StandReaction.Copy(),
            InAirReaction = InAirReaction.Copy(),
            GroundedReaction = GroundedReaction.Copy(),
            InPuppetReaction = InPuppetReaction.Copy()
        };
    }
}
