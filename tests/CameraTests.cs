using Cinemachine;
using quaveLia;
using RalleLio;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALLARIA;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Adds T on a new child of parent. SetParent keeps the world position, so the child sits at
    /// the world origin until it is placed.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    // A room as SceneLoader loads it: the scene, then the objects it holds (the girls' spawn point at x 2 and 6).
    static void Room()
    {
        Game.Boot();
        // SceneLoader is told the scene before it loads.
        Singleton<SceneLoader>.instance.SetActiveRCGScene("World_1_Detention");
        SceneManager.LoadScene("World_1_Detention");
        // LoadScene finishes only on the next frame, so one frame is ticked before the room's
        // objects are added.
        PlayerLoopDriver.Tick(1);
        // The table is filled only when empty, so attributes left by an earlier test are kept.
        if (PlayerAttributes.Instance.Players.Length == 0)
            PlayerAttributes.Instance.Players = System.Array.ConvertAll(new int[4], i => new PlayerAttributes.Attributes());
        // P1 and P2 exist before PlayerSpawnPoint is added, because adding a component to an
        // active object runs its Awake at once.
        GameObject spawn = new GameObject("PlayerSpawnPoint");
        Child<Transform>(spawn, "P1").position = new Vector3(2f, 0f, 0f);
        Child<Transform>(spawn, "P2").position = new Vector3(6f, 0f, 0f);
        spawn.AddComponent<PlayerSpawnPoint>();
    }

    // The GameplayCamera prefab: the output camera with its brain, the virtual camera with its confiner and
    // shake, and the target group with a slot for each girl and one for the boss.
    internal static GameplayCamera Rig()
    {
        // The rig is built inactive so no component on it wakes before the brain, confiner, shake,
        // target group and Follow are all in place. The SetActive(true) below wakes them together.
        GameObject rig = new GameObject("GameplayCamera");
        rig.SetActive(false);
        Camera output = Child<Camera>(rig, "Main Camera");
        // Camera.main finds the camera by this tag.
        output.gameObject.tag = "MainCamera";
        output.orthographic = true;
        output.gameObject.AddComponent<CinemachineBrain>();
        CinemachineVirtualCamera vcam = Child<CinemachineVirtualCamera>(rig, "VirtualCamera");
        // At z -10 the view is in front of the sprites at z 0, and the output camera is expected
        // to end at this z.
        vcam.transform.position = new Vector3(0f, 0f, -10f);
        vcam.gameObject.AddComponent<CinemachineConfiner>();
        vcam.gameObject.AddComponent<CameraShake>();
        CinemachineTargetGroup group = Child<CinemachineTargetGroup>(rig, "TargetGroup");
        group.m_Targets = new CinemachineTargetGroup.Target[3];
        vcam.Follow = group.transform;
        GameplayCamera camera = rig.AddComponent<GameplayCamera>();
        rig.SetActive(true);
        return camera;
    }

    // A girl of the boot's prefabs placed in the room, on pad id (her combat body is not driven here).
    static Player Girl(int id)
    {
        // Pad 0 gets Kyoko and any other id gets Misako.
        Player player = Object.Instantiate(Actors.Girl(id == 0 ? PlayerCharacters.Kyoko : PlayerCharacters.Misako)).GetComponent<Player>();
        // Her Player stays disabled and her body kinematic, so only the positions the test writes
        // move her.
        player.enabled = false;
        player.GetComponent<Rigidbody>().isKinematic = true;
        Game.Set(player.GetComponent<PlayerInput>(), "_playerId", id);
        return player;
    }

    // The girls leave with the test (unsaved), so that later rooms start without them.
    static void Leave(params Player[] girls)
    {
        foreach (Player girl in girls)
        {
            // This is set before the destroy so her state is not saved on the way out.
            girl._DoNotSaveOnDestroy = true;
            Object.DestroyImmediate(girl.gameObject);
        }
        // The slots are cleared so the next room's PlayerManager holds no destroyed girls.
        PlayerManager.Instance.Players[0] = null;
        PlayerManager.Instance.Players[1] = null;
    }

    [Fact]
    public void TheCameraFollowsBothGirlsAndShakes()
    {
        Room();
        GameplayCamera camera = Rig();
        Player kyoko = Girl(0);
        Player misako = Girl(1);
        // This is called after both girls exist, so the finished load takes them as PlayerOne and
        // PlayerTwo.
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished();
        try
        {
            PlayerLoopDriver.Tick(30);

            Assert.Same(kyoko, PlayerManager.Instance.PlayerOne);
            Assert.Same(misako, PlayerManager.Instance.PlayerTwo);
            Transform output = camera.GetCameraTransform(false);
            // The view is centred between the spawn points: (2 + 6) / 2 = 4.
            Assert.Equal(new Vector3(4f, 1f, -10f), output.position);

            // A hit shakes the view up and down around the girls, then it settles back.
            camera.Shake(0.1f, 0.5f);
            PlayerLoopDriver.Tick(1);
            // The second Shake argument shows as the size of the swing: 0.5 off the rest height,
            // to 3 decimals.
            Assert.Equal(0.5f, Mathf.Abs(output.position.y - 1f), 3);
            PlayerLoopDriver.Tick(60);
            // Sixty frames later the shake is over and the view is back at rest exactly.
            Assert.Equal(new Vector3(4f, 1f, -10f), output.position);

            // Misako walking right pulls the view after her.
            misako.transform.position = new Vector3(10f, 0f, 0f);
            PlayerLoopDriver.Tick(1);
            // The view is midway between Kyoko at 2 and Misako at 10: (2 + 10) / 2 = 6.
            Assert.Equal(6f, output.position.x, 3);
        }
        finally
        {
            Leave(kyoko, misako);
        }
    }

    static SpriteComponent Sprite(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        // The sprite is placed and given its sprite while inactive, so the SpriteComponent first
        // enables with both already set.
        go.SetActive(false);
        go.transform.position = position;
        SpriteComponent sprite = go.AddComponent<SpriteComponent>();
        sprite.sprite = new Sprite();
        go.SetActive(true);
        return sprite;
    }

    [Fact]
    public void TheSorterDrawsNearerSpritesInFrontEachFrame()
    {
        Room();
        Rig();
        // A higher z is farther away. The locker at z 0.5 is behind Kyoko at z 0 and draws with a
        // lower order.
        SpriteComponent back = Sprite("Locker", new Vector3(0f, 0f, 0.5f));
        SpriteComponent front = Sprite("Kyoko", new Vector3(0.2f, 0f, 0f));
        PlayerLoopDriver.Tick(1);
        Assert.True(front.spriteRenderer.sortingOrder > back.spriteRenderer.sortingOrder);

        // She walks up behind the locker.
        front.transform.position = new Vector3(0.2f, 0f, 1f);
        // At z 1 she is deeper than the locker at 0.5, so the orders flip by the next frame.
        PlayerLoopDriver.Tick(1);
        Assert.True(front.spriteRenderer.sortingOrder < back.spriteRenderer.sortingOrder);
    }

    static GameObject Effect(string name, float seconds, bool loop = false)
    {
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        ParticleSystem particles = prefab.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        // A one-shot effect is over 0.35 s after it starts: 0.25 s of emission plus 0.1 s for the
        // last particles.
        main.duration = seconds;
        main.loop = loop;
        main.startLifetime = 0.1f;
        return prefab;
    }

    [Fact]
    public void VfxManagerPlaysPooledEffectsAndKillsThemOnSceneLoad()
    {
        Room();
        GameObject spark = Effect("HitSpark", 0.25f);
        VfxObject hit = VfxManager.Get.PlayInWorld(spark, VfxManager.Flags.None, new Vector3(3f, 1f, 0f));
        GameObject instance = hit.Vfx;
        Assert.True(instance.activeInHierarchy);
        Assert.Equal(new Vector3(3f, 1f, 0f), instance.transform.position);
        Assert.True(instance.GetComponent<ParticleSystem>().isPlaying);

        // Once its particles are gone it goes back to the pool, and the next hit takes the same object.
        PlayerLoopDriver.Tick(30);
        Assert.False(instance.activeSelf);
        // An effect handed back to the pool leaves its transform with no effect list at all: null,
        // not an empty array.
        Assert.Null(VfxManager.Get.GetVfxObjectsForTransform(instance.transform));
        Assert.Same(instance, VfxManager.Get.PlayInWorld(spark, VfxManager.Flags.None, Vector3.zero).Vfx);

        // An aura that is never auto-killed stays on its girl until the next scene load.
        GameObject girl = new GameObject("Kyoko");
        VfxObject aura = VfxManager.Get.Play(Effect("Aura", 0.25f, true), girl.transform, VfxManager.Flags.NoAutoKill | VfxManager.Flags.InheritParentPosition);
        PlayerLoopDriver.Tick(60);
        Assert.True(aura.Vfx.activeSelf);
        // The gym is loaded to run the scene-load cleanup on live effects.
        SceneManager.LoadScene("World_1_Gym");
        PlayerLoopDriver.Tick(1);
        Assert.False(aura.Vfx.activeSelf);
        Assert.False(instance.activeSelf);
        // Unity's == reports a destroyed object as null. This shows the aura was deactivated for
        // reuse, not destroyed.
        Assert.True(aura.Vfx != null);
    }

    [Fact]
    public void OnlyLiveGirlsAreFollowedAndOnlyAConfinedCameraShakes()
    {
        Room();
        GameplayCamera camera = Rig();
        Player kyoko = Girl(0);
        Player misako = Girl(1);
        Singleton<SceneLoader>.instance.OnLoadingSceneFinished();
        try
        {
            Transform output = camera.GetCameraTransform(false);

            // Misako is down: the view goes to Kyoko alone.
            misako.IsDead = true;
            // The targets are rebuilt by hand after the death.
            camera.SetupTargets();
            PlayerLoopDriver.Tick(1);
            // This is Kyoko's spawn x, since only she is followed.
            Assert.Equal(2f, output.position.x, 3);

            // Stopping a shake ends it at once.
            camera.Shake(1f, 0.5f);
            PlayerLoopDriver.Tick(1);
            // Any shift from the rest height counts here; the size of the shake is checked in the
            // other camera test.
            Assert.NotEqual(1f, output.position.y, 3);
            camera.StopShake();
            PlayerLoopDriver.Tick(1);
            Assert.Equal(1f, output.position.y, 3);

            // Without a confiner on the virtual camera the shake leaves the view still.
            Object.DestroyImmediate(camera.GetComponentInChildren<CinemachineConfiner>());
            camera.Shake(1f, 0.5f);
            PlayerLoopDriver.Tick(1);
            Assert.Equal(1f, output.position.y, 3);
        }
        finally
        {
            Leave(kyoko, misako);
        }
    }

    [Fact]
    public void SpritesSortWithTheirOwnerAreForcedOrKeptBelowAndTheSceneCanSortFlat()
    {
        Room();
        Rig();
        SpriteComponent back = Sprite("Locker", new Vector3(0f, 0f, 0.5f));
        SpriteComponent girl = Sprite("Kyoko", new Vector3(0.2f, 0f, 0f));
        SpriteComponent shadow = Sprite("Shadow", new Vector3(0.2f, 0f, 0f));
        // The shadow takes the girl's order plus its priority, so -5 puts it five below her.
        shadow.sortWithObj = girl.gameObject;
        shadow.sortWithPriority = -5;
        SpriteComponent sign = Sprite("Sign", new Vector3(10f, 0f, 0f));
        // A forced sort uses its priority as the order as it stands. The sign is at x 10, away
        // from the others.
        sign.forceSort = true;
        sign.forceSortPriority = 500;
        PlayerLoopDriver.Tick(1);
        Assert.Equal(girl.spriteRenderer.sortingOrder - 5, shadow.spriteRenderer.sortingOrder);
        Assert.Equal(500, sign.spriteRenderer.sortingOrder);
        Assert.True(girl.spriteRenderer.sortingOrder > back.spriteRenderer.sortingOrder);

        // A sprite told never to draw above the locker stays under it where they overlap.
        girl._DoNotSortAboveThis = back;
        PlayerLoopDriver.Tick(1);
        // She is kept two below the locker, whatever her depth.
        Assert.Equal(back.spriteRenderer.sortingOrder - 2, girl.spriteRenderer.sortingOrder);
        girl._DoNotSortAboveThis = null;

        // A scene that sorts flat orders by the sprites' own priorities, whatever their depth.
        GameObject settings = new GameObject("SceneSettings");
        // The mode is set while the object is inactive, so SceneSettings starts with the flat mode
        // already in its field.
        settings.SetActive(false);
        Game.Set(settings.AddComponent<SceneSettings>(), "_sortMode", Sorter.SortMode._2d);
        settings.SetActive(true);
        // Her priority is below the locker's, so in flat mode she draws under it although she is
        // nearer.
        girl.sortWithPriority = -1;
        PlayerLoopDriver.Tick(1);
        Assert.True(girl.spriteRenderer.sortingOrder < back.spriteRenderer.sortingOrder);
        // Destroy takes effect at the end of the frame, hence the tick before the reset.
        // Sorter.sortMode is static and outlives the test, and later tests expect Default.
        Object.Destroy(settings);
        PlayerLoopDriver.Tick(1);
        Sorter.sortMode = Sorter.SortMode.Default;
    }

    [Fact]
    public void AnAnimationsEffectPlaysOnceFollowsAndEndsWithTheMoveAndAFireAndForgetOneEndsWithItsOwner()
    {
        Room();
        GameObject fighter = new GameObject("Kyoko");
        Animator animator = fighter.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController();
        animator.Play("Punch");
        VfxAttachmentPlayer player = fighter.AddComponent<VfxAttachmentPlayer>();
        GameObject data = PlayerLoopDriver.CreatePrefab("PunchTrail");
        data.AddComponent<VfxData2D>().vfx = Effect("Trail", 0.25f, true);
        AnimationEvent punch = new AnimationEvent { objectReferenceParameter = data };
        // One frame lets the Animator enter Punch before the event fires.
        PlayerLoopDriver.Tick(1);

        // The move fires its event twice: one trail, riding on her.
        player.VfxAttachment2D(punch);
        player.VfxAttachment2D(punch);
        // The second event during the same move adds nothing: there is one effect on her
        // transform.
        VfxObject[] trails = VfxManager.Get.GetVfxObjectsForTransform(fighter.transform);
        Assert.Single(trails);
        fighter.transform.position = new Vector3(1f, 0f, 0f);
        PlayerLoopDriver.Tick(20);
        // Her move to x 1 is matched exactly, so the trail is carried with her.
        Assert.Equal(fighter.transform.position, trails[0].Vfx.transform.position);
        Assert.True(trails[0].Vfx.activeSelf);

        // The next move ends it.
        animator.Play("Idle");
        PlayerLoopDriver.Tick(30);
        Assert.False(trails[0].Vfx.activeSelf);

        // A fire-and-forget loop ends when its owner goes.
        GameObject thug = new GameObject("Thug");
        VfxObject smoke = VfxManager.Get.Play(Effect("Smoke", 0.25f, true), thug.transform, VfxManager.Flags.FireAndForget);
        PlayerLoopDriver.Tick(30);
        Assert.True(smoke.Vfx.activeSelf);
        // Deactivating the owner, without destroying it, is enough to end a FireAndForget effect.
        thug.SetActive(false);
        PlayerLoopDriver.Tick(30);
        Assert.False(smoke.Vfx.activeSelf);
    }
}
