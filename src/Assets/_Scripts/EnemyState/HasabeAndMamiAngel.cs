/*
 * HasabeAndMamiAngel is a sub-boss angel tied to the main HasabeAndMamiBossEntity, which it finds
 * in Awake. Damage the angel takes is forwarded to the main boss. Every hit kind, and death, goes
 * to DoHit. DoHit picks a direction from the attacker's x and switches to a grounded hit when the
 * main boss's stamina is 0 or less, or to a flying hit otherwise. Between attacks, FindNextMove
 * sends the angel to random points inside a tapering area. After enough moves it fires a laser,
 * chosen by whether a player is near; the laser waits in a coroutine until the state machine is in
 * a movement state. _IndexOfWhichAngel selects this angel's effects and voice lines.
 */
using System.Collections;
using UnityEngine;

namespace VALLARIA
{
  public class HasabeAndMamiAngel : SubBossBaseEntity
  {
    /// <summary>
    /// Index into _vfx_Trail, _vfx_Dissapear, _Angel_SpawningSFX_VO and _Angel_gethitSFX_VO, so
    /// every one of these arrays needs an entry at this index.
    /// </summary>
    public int _IndexOfWhichAngel = 0;

    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    [SerializeField] GameObject _VFX_AngelHurt_WallBounce;


    void PlayAngleHurt_WallBounce(Vector3 whereToPlay)
    {
      // Nothing plays when no bounce prefab is assigned.
      if (_VFX_AngelHurt_WallBounce != null)
      {
        quaveLia.VfxObject newVFX =
          quaveLia.VfxManager.Get.PlayInWorld(
          _VFX_AngelHurt_WallBounce, quaveLia.VfxManager.Flags.FireAndForget, whereToPlay, raiseSort: true);

        VfxHelper.SetSortProxy(newVFX, int.MinValue);
      
      }
    }

    protected override void OnCollisionStay(Collision other)
    {
      base.OnCollisionStay(other);
      // Bounces only apply while the angel is flying from a hit. Each wall sets the hurt direction
      // away from itself, and the effect plays only when that direction actually changes, so
      // staying in contact for many steps plays it once.
      if (Fsm.IsCurrentState<HAMAngel_GetHit_Fly>() == true)
      {
        switch (other.gameObject.name)
        {
          case "BackCollision":
            if (_Angel_HurtDIR_Z != -1)
            {
              PlayAngleHurt_WallBounce(other.contacts[0].point);
              _Angel_HurtDIR_Z = -1;
            }
            break;
          case "FrontCollision":
            if (_Angel_HurtDIR_Z != 1)
            {
              PlayAngleHurt_WallBounce(other.contacts[0].point);
              _Angel_HurtDIR_Z = 1;
            }
            break;
          case "LeftCollision":
            if (_Angel_HurtDIR_X != 1)
            {
              PlayAngleHurt_WallBounce(other.contacts[0].point);
              _Angel_HurtDIR_X = 1;
            }
            break;
          case "RightCollision":
            if (_Angel_HurtDIR_X != -1)
            {
              PlayAngleHurt_WallBounce(other.contacts[0].point);
              _Angel_HurtDIR_X = -1;
            }
            break;
        }
      }
    }

    protected override void Awake()
    {
      base.Awake();
      // The main boss must be in the scene, because DamageEvent, DoHitReaction and
      // PlayGetHitSounds read it.
      _theMainBossEntity = FindObjectOfType<HasabeAndMamiBossEntity>();
    }

    protected override void Start()
    {
      base.Start();
      HitTrack.bEnable = false;
      Fsm.ChangeState<HAMAngel_Spawn>(999);
    }

    /// <summary>
    /// Left empty: in this class, attacks start from FindNextMove.
    /// </summary>
    protected override void ChangeToAttackState()
    {
    }

    DamageInfo _LastDamageInfo;

    public override void DamageEvent(DamageInfo damageInfo)
    {
      // Stored first, because DoHit, which the reaction and death overrides call, reads the
      // attacker from it. The damage is then passed on to the main boss with this angel as the
      // source.
      _LastDamageInfo = damageInfo;
      base.DamageEvent(damageInfo);
      _theMainBossEntity.DoDamage(damageInfo, this);
    }

    /// <summary>
    /// Every hit kind and death lead to the same hit reaction.
    /// </summary>
    public override void ReactGetHit() { DoHit(); }
    public override void ReactKnockdown() { DoHit(); }
    public override void ReactBlownback() { DoHit(); }
    public override void ReactGroundhit() { DoHit(); }
    public override void ReactHeldhit() { DoHit(); }
    public override void DeathEvent(DamageInfo damageInfo) { DoHit(); }

    [NaughtyAttributes.BoxGroupAttribute("FloatingChasingEntity values")]
    [SerializeField] GameObject mVFX_GetHit = null;


    void DoHit()
    {
      int iDirection = 0;
      // A difference of zero or more (the angel to the right of, or level with, the attacker)
      // gives 1, and less gives -1. For example, angel x 2 and attacker x 3 give -1.
      float diffX = transform.position.x - _LastDamageInfo.Attacker.GetGameObject().transform.position.x;
      if (diffX < 0)
      {
        iDirection = -1;
      }
      else
      {
        iDirection = 1;
      }
      DoHitReaction(iDirection);

      if (mVFX_GetHit != null)
      {
        var newVFX =
          quaveLia.VfxManager.Get.Play(mVFX_GetHit, transform, flags: quaveLia.VfxManager.Flags.FireAndForget |
            quaveLia.VfxManager.Flags.InheritParentPosition |
            quaveLia.VfxManager.Flags.InheritParentRotation );

        var sortProxy = newVFX.Vfx.GetComponentInChildren<RalleLio.SortProxy>();
        if (sortProxy != null)
        {
          sortProxy.updateTarget(null);
        }
      }
    }




    public int _DoHitReactionDirection;

    public Vector3 _GoToLocation_EndPos;

    /// <summary>
    /// The direction is kept in a public field. Main boss stamina of 0 or less chooses
    /// HAMAngel_GetHit; otherwise the angel flies with HAMAngel_GetHit_Fly.
    /// </summary>
    public void DoHitReaction(int nDirection = -1)
    {
      _DoHitReactionDirection = nDirection;

        if (Fsm != null)
        {
          if (_theMainBossEntity.Stamina <= 0)
          {
            Fsm.ChangeState<HAMAngel_GetHit>(999);
          }
          else
          Fsm.ChangeState<HAMAngel_GetHit_Fly>(999);
        }
    }



    #region Angel Movement stuff
    #region attack setting

    /// <summary>
    /// Number of moves before an attack. FindNextMove compares the incremented count against it.
    /// </summary>
    private int _whenToAttack = 2;

    [NaughtyAttributes.BoxGroupAttribute("Angel Movement")]
    [SerializeField] public float _SpawnDuration = 3;
    [NaughtyAttributes.BoxGroupAttribute("Angel Movement")]
    [SerializeField] public float _MoveDuration = 3;
    [NaughtyAttributes.BoxGroupAttribute("Angel Movement")]
    [SerializeField] public float _WaitAtLocation = 3;

    private int _currentMoveCount;

    [NaughtyAttributes.BoxGroupAttribute("Angel Movement")]
    [SerializeField] public float _FlyToBodyLocation_LaserMouth = 3;
    [NaughtyAttributes.BoxGroupAttribute("Angel Movement")]
    [SerializeField] public float _FlyToBodyLocation_Dead = 3;
    [NaughtyAttributes.BoxGroupAttribute("Angel Movement")]
    [SerializeField] public int _HowManyGoundhitDeadEnemyUntilFireLaserMouth = 3;

    #endregion attack setting

    public void FindAndGoToLocation()
    {
      FindLocationToGoTo();
      Fsm.ChangeState<HAMAngel_GoToLocation>(999);
    }

    public void ResetCurrentMoveCount(int nCurrentMoveCount = 0)
    {
      _currentMoveCount = nCurrentMoveCount;
    }



    public void FindNextMove()
    {
      // With _whenToAttack 2 and the count reset to 0, the first call counts 1 and moves, and the
      // second counts 2 and attacks. This method never resets the count, so each later call
      // attacks until ResetCurrentMoveCount lowers it.
      _currentMoveCount++;
      if (_currentMoveCount >= _whenToAttack)
      {
        //if near any of the players, do sqaud attack
        bool attackSquadSkill = false;
        foreach (var player in PlayerManager.Instance.Players)
        {
          if (player ==  null)
            continue;

          {
              Vector3 distance = transform.position - player.transform.position;
              // A player counts as near within 2 units on x and 1 on z. Any single near player
              // chooses the mouth laser.
              if (Mathf.Abs(distance.x) <= 2 && Mathf.Abs(distance.z) <= 1)
              {
                  attackSquadSkill = true;
              }   
          }
        }


        if (attackSquadSkill)
        {
          DoLaserMouth();
        }
        else
        {
              DoLaserEyes();
        }
      }
      else
      {
        FindAndGoToLocation();
      }
    }

    void FindLocationToGoTo()
    {
      // Picks z between -4 and -2, then narrows the allowed x half-width linearly from 5 at z -4
      // to 3.6 at z -2. For example, z -3 gives InverseLerp 0.5 and a half-width of 4.3, so x is
      // drawn from -4.3 to 4.3. Height is fixed at 2.5.
      float X_MAX = 5;
      float X_MIN = 3.6f;
      float Z_MAX = -2f;
      float Z_MIN = -4f;


      _GoToLocation_EndPos = transform.position;
      _GoToLocation_EndPos.y = 2.5f;

      //Z is depth
      float zRandom = Random.Range(Z_MIN, Z_MAX);

      //range lerp on X
      float lerpRange = Mathf.InverseLerp(Z_MIN, Z_MAX, zRandom);

      //Use that range lerp on X axis to lerp the X range
      float xRangeLimit = Mathf.Lerp(X_MAX, X_MIN, lerpRange);

      //Get the final rand X
      float xRandom = Random.Range(-xRangeLimit, xRangeLimit);

      _GoToLocation_EndPos.x = xRandom;
      _GoToLocation_EndPos.z = zRandom;
    }

    public Vector3 KeepInArea(Vector3 vec3Position)
    {
      // Uses the same taper over a narrower z band, -3.75 to -2.25, and leaves y untouched. For
      // example, (6, y, -5) clamps z to -3.75, which gives a half-width of 5, so x becomes 5.
      float X_MAX = 5;
      float X_MIN = 3.6f;
      float Z_MAX = -2.25f;
      float Z_MIN = -3.75f;

      //clamp z
      if (vec3Position.z < Z_MIN) vec3Position.z = Z_MIN;
      if (vec3Position.z > Z_MAX) vec3Position.z = Z_MAX;

      //range lerp on X
      float lerpRange = Mathf.InverseLerp(Z_MIN, Z_MAX, vec3Position.z);

      //Use that range lerp on X axis to lerp the X range
      float xRangeLimit = Mathf.Lerp(X_MAX, X_MIN, lerpRange);

      //clamp x
      if (vec3Position.x < -xRangeLimit) vec3Position.x = -xRangeLimit;
      if (vec3Position.x > xRangeLimit) vec3Position.x = xRangeLimit;
      return vec3Position;
    }
    #endregion Angel Movement stuff

    #region AngelGoHere
    void Update()
    {
      base.Update();

    }

    #region LaserEyes
    public void DoLaserEyes()
    {
      // Unhittable straight away, before the coroutine's wait ends.
      _CanNotGetHit = true;
      StartCoroutine(Co_WaitThenDoLaserEye());
    }

    IEnumerator Co_WaitThenDoLaserEye()
    {
      // Skips one frame, then checks every frame until the state machine is in GoToLocation or
      // WaitAtLocation, so the laser always starts from one of these movement states.
      yield return null;
      while (Fsm.IsCurrentState<HAMAngel_GoToLocation>() == false &&
              Fsm.IsCurrentState<HAMAngel_WaitAtLocation>() == false)
      {
        //keep waiting
        yield return null;
      }
      DoLaserEyes_Shoot();
    }

    void DoLaserEyes_Shoot()
    {
      Fsm.ChangeState<HAMAngel_FireLaserEyes>();
    }

    #endregion LaserEyes

    #region LaserMouth
    public void DoLaserMouth(bool bGoToBody = false)
    {
      _CanNotGetHit = true;
      StartCoroutine(Co_WaitThenDoLaserMouth(bGoToBody));
    }

    IEnumerator Co_WaitThenDoLaserMouth(bool bGoToBody = false)
    {
      yield return null;
      while (Fsm.IsCurrentState<HAMAngel_GoToLocation>() == false &&
              Fsm.IsCurrentState<HAMAngel_WaitAtLocation>() == false)
      {
        //keep waiting
        yield return null;
      }
      DoLaserMouth_Shoot(bGoToBody);
    }

    void DoLaserMouth_Shoot(bool bGoToBody = false)
    {
      // bGoToBody selects the mouth-laser state that goes to a location first.
      if (bGoToBody)
      {
        Fsm.ChangeState<HAMAngel_FireLaserMouth_GoToLocation>();
      }
      else
      {
        Fsm.ChangeState<HAMAngel_FireLaserMouth>();
      }
    }
      #endregion LaserMouth


      #region Angel SFX and VFX
      [NaughtyAttributes.BoxGroupAttribute("Angel_VFX")]
      [SerializeField] VfxPlayOnEnableDisable _vfxPlayer_Trail;
      [NaughtyAttributes.BoxGroupAttribute("Angel_VFX")]
      [SerializeField] VfxPlayOnEnableDisable _vfxPlayer_Dissapear;
      [NaughtyAttributes.BoxGroupAttribute("Angel_VFX")]
      [SerializeField] GameObject[] _vfx_Trail;
      [NaughtyAttributes.BoxGroupAttribute("Angel_VFX")]
      [SerializeField] GameObject[] _vfx_Dissapear;



      public void SetVFX()
      {
        // Both arrays must have an entry for this angel's index.
        _vfxPlayer_Trail.mPrefab_VFX = _vfx_Trail[_IndexOfWhichAngel];
        _vfxPlayer_Dissapear.mPrefab_VFX = _vfx_Dissapear[_IndexOfWhichAngel];
      }

      [NaughtyAttributes.BoxGroupAttribute("Angel_SFX")]
      [FMODUnity.EventRef]
      [SerializeField] protected string _Angel_SpawningSFX;
      [NaughtyAttributes.BoxGroupAttribute("Angel_SFX_VO")]
      [FMODUnity.EventRef]
      [SerializeField] protected string[] _Angel_SpawningSFX_VO;

      [NaughtyAttributes.BoxGroupAttribute("Angel_SFX")]
      [FMODUnity.EventRef]
      [SerializeField] protected string _angel_shoot_projectile_sfx;
      [NaughtyAttributes.BoxGroupAttribute("Angel_SFX")]
      [FMODUnity.EventRef]
      [SerializeField] protected string _angel_gethit_sfx;
      [NaughtyAttributes.BoxGroupAttribute("Angel_SFX_VO")]
      [FMODUnity.EventRef]
      [SerializeField] protected string[] _Angel_gethitSFX_VO;

      void OnEnable()
      {
        // Spawn sounds play each time the object is enabled, including the voice line for this
        // angel's index.
        RCGAudio.instance.PlayOneShot(_Angel_SpawningSFX, transform.position);
        RCGAudio.instance.PlayOneShot(_Angel_SpawningSFX_VO[_IndexOfWhichAngel], transform.position);
      }

      public void PlayGetHitSounds()
      {
        RCGAudio.instance.PlayOneShot(_angel_gethit_sfx, transform.position);
        // The generic hit sound always plays, but the voice line plays only while the main boss
        // still has stamina.
        if (_theMainBossEntity.Stamina> 0)
        {
          RCGAudio.instance.PlayOneShot(_Angel_gethitSFX_VO[_IndexOfWhichAngel], transform.position);
        }
      }
      #endregion Angel SFX and VFX
      public void _ANIMATION_FireLaserEyes()
    {
      // Aims at the leftmost living player. With none, FireOnTarget fires straight down.
      Player target = PlayerManager.Instance.GetAlivePlayer_LeftMost();

        RCGAudio.instance.PlayOneShot(_angel_shoot_projectile_sfx, transform.position);

        FireOnTarget(target, _LaserEyes);
    }

    void FireOnTarget(Player target, AboboProjectileController laserEyes)
    {
      // With no target the direction stays (0, -1, 0). With a target, the aim point is set to a
      // fixed floor height and clamped by KeepInArea, and the direction from _LaserEyes to it is
      // normalized. Either way, after scaling the shot speed equals _LaserEyes_Speed whatever the
      // distance.
      Vector3 dir = Vector3.zero;
      dir.y = -1;
      if (target != null)
      {
        Vector3 target_pos = target.transform.position;
        target_pos.y = 0.00268507f;

        target_pos = KeepInArea(target_pos);

        dir = target_pos - _LaserEyes.transform.position;
      
        dir.Normalize();
      }

      dir *= _LaserEyes_Speed;

      laserEyes.vec3_velocity = dir;
      laserEyes.FireProjectile(1, TeamType.Enemy);
    }
    [NaughtyAttributes.BoxGroupAttribute("Angel Laser Eye")]
    [SerializeField] AboboProjectileController _LaserEyes;
    [NaughtyAttributes.BoxGroupAttribute("Angel Laser Eye")]
      [SerializeField] AboboProjectileController _LaserEyes_RightEye;
      [NaughtyAttributes.BoxGroupAttribute("Angel Laser Eye")]
    [SerializeField] float _LaserEyes_Speed;
    #endregion AngelGoHere

    public override void HitSomething(IDamageable victim, DamageInfo damageInfo)
    {
      base.HitSomething(victim, damageInfo);

    }

    [NaughtyAttributes.BoxGroupAttribute("Angel")]
    [SerializeField] public AnimationCurve _Angel_Curve_FlyHitY;



    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    public float _Angel_Speed_X = 2;
    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    public float _Angel_Speed_Z = 1;
    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    public float _Angel_Deceleration_X = 2;
    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    public float _Angel_Deceleration_Z = 1;

    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    public float _Angel_HurtDuration = 3;
    /// <summary>
    /// Set by wall contact in OnCollisionStay. X becomes 1 after the left wall and -1 after the
    /// right wall; z becomes -1 after the back wall and 1 after the front wall.
    /// </summary>
    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    public float _Angel_HurtDIR_X = 0;
    [NaughtyAttributes.BoxGroupAttribute("Angel_Hurt")]
    public float _Angel_HurtDIR_Z = 0;
  }
}
