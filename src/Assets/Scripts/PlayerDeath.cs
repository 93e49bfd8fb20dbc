/*
 * Tracks one player's death through two flags. Die marks the player dead, plays the victim
 * reaction, sends an analytics event and may grant an achievement. Update is polled while the
 * flags are set; once the player is grounded and the current animation has finished, it switches
 * the player to a lying or falling death state, and does so only once per death. Revive clears
 * both flags and tells PlayerDeathManager the player is back in the game.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VALLARIA
{
  public class PlayerDeath
  {
    private Player _player;
    private bool _pendingDeath = false;  // player death animation is not complete, new state cannot start
    private bool _dying = false;     // until player gets up, this will be true
    public PlayerDeath(Player player)
    {
      _player = player;
    }
    public bool IsDying()
    {
      return _dying;
    }
    public void Die(DamageInfo damageInfo)
    {
      _player.IsDead = true;
      _pendingDeath = true;
      _dying = true;
      _player.VictimReaction.DoReaction(damageInfo, true, true);
      // The argument is true unless the manager counts exactly one living player. The manager's
      // counts come from its own per-slot flags, which this class does not set.
      _player.ToggleDeathAngel(!Singleton<PlayerDeathManager>.instance.Only1PlayerAlive());

      // ANALYTICS
      var analyticsDictionary = new Dictionary<string, object>()
      {
        { "World", SceneLoader.GetCurrentWorld() },
        { "Scene", SceneManager.GetActiveScene().name }
      };
      Singleton<RCGAnalytics>.instance.Event("PlayerDeath", analyticsDictionary);


      // The achievement is granted only when another Player dealt the blow. A null damageInfo
      // skips this step.
      if (damageInfo != null &&  damageInfo.Attacker is VALLARIA.Player)
        AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.Renegade, 1);
    }

    public void Revive()
    {
      _player.IsDead = false;
      _pendingDeath = false;
      _dying = false;
      Singleton<PlayerDeathManager>.instance.PlayerRevive(_player.PlayerID);
    }

    public void Update()
    {
      // _pendingDeath makes the state change happen only once. Reset clears that flag without
      // clearing _dying, which stops the change from happening at all.
      if (_player.IsDead && _pendingDeath && _player.IsGrounded && _player.IsAnimFinished())
      {
        GotoGroundedDeathState();
        _pendingDeath = false;
      }
    }

    private void GotoGroundedDeathState()
    {
      if (_player.IsLying)
      {
        // Both branches pass the same high priority, 99999, to ChangeState.
        _player.ChangeState<PlayerDeathLie>(99999);
      }
      else
      {
        _player.ChangeState<PlayerDeathFall>(99999);
      }
    }

    public void Reset()
    {
      _pendingDeath = false;
    }
  }
}
