/*
 * Singleton holding one RumbleAttachmentData reference per gameplay or UI moment, grouped in the
 * inspector by player, character, enemy, UI and environment. Each entry can be passed to Rumble's
 * methods. Being IAssetable lets it be listed in RequiredAssets.Assets, where LoadRequiredAssets
 * reuses a same-named existing object instead of spawning another. Awake keeps its object alive
 * across scene loads, so one set of definitions persists through scene switches.
 */
using NaughtyAttributes;
using UnityEngine;

public class RumbleDefs : Singleton<RumbleDefs>, IAssetable
{
    /// <summary>
    /// Each field refers to a RumbleAttachmentData component assigned in the inspector; an
    /// unassigned field stays null, so check it before passing it to Rumble.
    /// </summary>
    [BoxGroup("Player")] public RumbleAttachmentData PlayerBlock;
    [BoxGroup("Player")] public RumbleAttachmentData PlayerGethit;
    [BoxGroup("Player")] public RumbleAttachmentData PlayerGrabbed;
    [BoxGroup("Player")] public RumbleAttachmentData PlayerGrabhit;
    [BoxGroup("Player")] public RumbleAttachmentData PlayerGroundhit;
    [BoxGroup("Player")] public RumbleAttachmentData PlayerWallhit;
    [BoxGroup("Player")] public RumbleAttachmentData PlayerKnockdown;
    [BoxGroup("Player")] public RumbleAttachmentData PlayerDefeated;

    [BoxGroup("Breakable")] public RumbleAttachmentData BreakableBreak;

    [BoxGroup("Misako")] public RumbleAttachmentData MisakoBackpackSwing;
    [BoxGroup("Misako")] public RumbleAttachmentData MisakoRocketUppercut;
    [BoxGroup("Misako")] public RumbleAttachmentData MisakoStonehands;

    [BoxGroup("Kyoko")] public RumbleAttachmentData KyokoDive;
    [BoxGroup("Kyoko")] public RumbleAttachmentData KyokoAcrocircus;
    [BoxGroup("Kyoko")] public RumbleAttachmentData KyokoDragonfeet;
    [BoxGroup("Kyoko")] public RumbleAttachmentData KyokoHurricanekick;

    [BoxGroup("Kunio")] public RumbleAttachmentData KunioBulldog;
    [BoxGroup("Kunio")] public RumbleAttachmentData KunioTowelslap;

    [BoxGroup("Riki")] public RumbleAttachmentData RikiMountattack;
    [BoxGroup("Riki")] public RumbleAttachmentData RikiShadowcomb;
    [BoxGroup("Riki")] public RumbleAttachmentData RikiStonehands;

    [BoxGroup("Enemy")] public RumbleAttachmentData EnemyGethit;
    [BoxGroup("Enemy")] public RumbleAttachmentData EnemyBlownback;
    [BoxGroup("Enemy")] public RumbleAttachmentData EnemyGrabhit;
    [BoxGroup("Enemy")] public RumbleAttachmentData EnemyRecruited;

    [BoxGroup("Abobo")] public RumbleAttachmentData AboboWorldbreaker;

    [BoxGroup("HasabeMami")] public RumbleAttachmentData HasabeMamiAgrocircus;

    [BoxGroup("Misuzu")] public RumbleAttachmentData MisuzuMeteorLand;
    [BoxGroup("Misuzu")] public RumbleAttachmentData MisuzuPillarBreak;

    [BoxGroup("UI")] public RumbleAttachmentData UI_Pause;
    [BoxGroup("UI")] public RumbleAttachmentData UI_TutorialJingle;
    [BoxGroup("UI")] public RumbleAttachmentData UI_Levelup;
    [BoxGroup("UI")] public RumbleAttachmentData UI_Playerjoin;
    [BoxGroup("UI")] public RumbleAttachmentData UI_Confirm;
    [BoxGroup("UI")] public RumbleAttachmentData UI_ScreenlockChainsAppear;
    [BoxGroup("UI")] public RumbleAttachmentData UI_ScreenlockChainsBreak;
    [BoxGroup("UI")] public RumbleAttachmentData UI_ScreenlockAccessoryEquip;

    [BoxGroup("Environment")] public RumbleAttachmentData EnvExplode;
    [BoxGroup("Environment")] public RumbleAttachmentData EnvToySqueak;

    void Awake()
    {
        // Without this the definitions would be destroyed on the next scene load while
        // LoadRequiredAssets still holds the object in its static list.
        DontDestroyOnLoad(gameObject);
    }
}
