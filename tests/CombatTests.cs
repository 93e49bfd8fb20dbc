/*
 * Builds a Unity combat room and its fighters from prefabs and asset data, then drives them frame
 * by frame through PlayerLoopDriver.Tick, with Rewired pad input, to check movement, attacks,
 * hits, weapons, throws and guards. Each test first calls Actors.Room, which loads the scene, sets
 * the fighter layer matrix, fills missing rumble presets and player attributes, and lays a floor
 * at y = 0. Actors.Leave, run from CombatTests.Dispose, turns the layer matrix back and restores
 * the attributes table. Player, Enemy and Weapon then place fighters, and Move, Link and Moves
 * build the move sets they use. Changes to process-wide state such as equips, inventories and
 * difficulty are undone in finally blocks so that later tests start clean.
 */
using ReInput = Rewired.ReInput;
using UnityEngine;
using Player = VALLARIA.Player;
using VALLARIA;
using Xunit;

// Builds a room and the fighters as their prefabs hold them: the girls are the boot's (host/Program.cs), an enemy is
// built on the same fighter's body (Boot.Fighter), a weapon as its prefab holds it.
public static class Actors
{
    /// <summary>
    /// These layer indices are read once, when Actors is first used. Layers builds its matrix from
    /// six of them, and Ground is the layer given to the floor and to the tests' walls.
    /// </summary>
    public static readonly int Body = LayerMask.NameToLayer("EntityCollision");
    public static readonly int Defense = LayerMask.NameToLayer("DefenseCollision");
    public static readonly int Attack = LayerMask.NameToLayer("Attack");
    public static readonly int Ground = LayerMask.NameToLayer("Default");
    public static readonly int Detect = LayerMask.NameToLayer("DetectEntity");
    public static readonly int Interactables = LayerMask.NameToLayer("Interactables");
    public static readonly int Passive = LayerMask.NameToLayer("Passive");

    // A room to fight in: the scene loaded, the project's layer matrix, the boot's managers and assets the fight
    // reads, a floor at y = 0.
    public static void Room(string scene = "World_1_Detention")
    {
        Game.Scene(scene);
        // A load that the SceneLoader still had going ends on this scene: let it finish, then clear the girls it placed.
        for (int i = 0; i < 300 && (i < 30 || Singleton<SceneLoader>.instance._isSceneLoading); i++)
            PlayerLoopDriver.Tick(1);
        // Girls the scene spawned are destroyed at once, so the only player in a test is the one
        // Actors.Player places. Null slots in Players are skipped.
        foreach (Player left in PlayerManager.Instance.Players)
        {
            if (left != null)
                Object.DestroyImmediate(left.gameObject);
        }
        Layers(true);
        // Ground is the "Default" layer, which Unity numbers 0, so this ORs bit 1 into the ground
        // mask. A bit that is already set stays set, so a repeated Room changes nothing here. The
        // int result of | is cast back to LayerMask.
        Game.Set(GlobalSettings.instance, "_groundLayers", (LayerMask)(GlobalSettings.instance.groundLayers | 1 << Ground));
        // The scene's own managers and the boot assets that the fight reads.
        new GameObject("CombatEnitityMainManager").AddComponent<CombatEnitityMainManager>();
        // The rumble presets the boot's RumbleDefs holds (a pad with vibration may be plugged in).
        RumbleDefs rumble = Singleton<RumbleDefs>.instance;
        // PlayerBlock being null is taken as the sign that the presets are missing. When it holds
        // one, no field is touched.
        if (rumble.PlayerBlock == null)
        {
            // One component, lasting 0.25 at intensity 1, is assigned to every public
            // RumbleAttachmentData field of RumbleDefs that is still null. Fields that already
            // hold a preset keep it.
            RumbleAttachmentData buzz = rumble.gameObject.AddComponent<RumbleAttachmentData>();
            buzz.duration = 0.25f;
            buzz.intensity = 1f;
            foreach (System.Reflection.FieldInfo f in typeof(RumbleDefs).GetFields())
            {
                if (f.FieldType == typeof(RumbleAttachmentData) && f.GetValue(rumble) == null)
                    f.SetValue(rumble, buzz);
            }
        }
        PlayerAttributes attributes = PlayerAttributes.Instance;
        // An empty Players array gets four fresh Attributes entries, so indexing by
        // PlayerCharacters, as the damage test does to reach Kyoko's Equips, finds a slot.
        if (attributes.Players.Length == 0)
        {
            attributes.Players = new PlayerAttributes.Attributes[4];
            for (int i = 0; i < 4; i++)
                attributes.Players[i] = new PlayerAttributes.Attributes();
        }
        // The attributes table the girls' stats come from: the same stats at every level (a saved level may be
        // any); Dispose gives back the table that was there.
        s_table = attributes.AttributeData;
        attributes.AttributeData = ScriptableObject.CreateInstance<PlayerData_Attributes>();
        // Index 0 is Level 1 and index 49 is Level 50. Every entry has StaminaValue 1000,
        // SpecialValue 100, the remaining values at 1, 8 inventory slots and 100 XP required.
        PlayerData_Attributes.LoadedPlayerAttribute[] levels = new PlayerData_Attributes.LoadedPlayerAttribute[50];
        for (int i = 0; i < levels.Length; i++)
            levels[i] = new PlayerData_Attributes.LoadedPlayerAttribute
            {
                Level = i + 1, StaminaLevel = 1, StaminaValue = 1000, SpecialLevel = 1, SpecialValue = 100, AgilityLevel = 1, AgilityValue = 1f,
                WeaponsLevel = 1, WeaponsValue = 1f, AttackLevel = 1, AttackValue = 1f, LuckLevel = 1, LuckValue = 1f, InventorySlots = 8, XPRequired = 100,
            };
        // The level array is wrapped in LoadedPlayerAttributes and written into the new asset's
        // _playerAttributes field by name through Game.Set.
        Game.Set(attributes.AttributeData, "_playerAttributes", new PlayerData_Attributes.LoadedPlayerAttributes { Stats = levels });
        // Each effect manager gets the PlayerAttributes instance only when its _playerAttributes
        // field is null. A manager the scene already wired keeps its own reference.
        foreach (object manager in new object[] { PlayerEquipEffectManager.Instance, PlayerUseableEffectManager.Instance })
        {
            if (Game.Get(manager, "_playerAttributes") == null)
                Game.Set(manager, "_playerAttributes", attributes);
        }
        // A box 1 unit thick, centred at y = -0.5, has its top face at y = 0. That is why the jump
        // test expects her back within ±0.05 of zero. Its 200 × 200 extent spans x and z from -100
        // to 100.
        GameObject floor = new GameObject("Floor");
        floor.layer = Ground;
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
    }

    /// <summary>
    /// This is the AttributeData that Room replaced, kept for Leave. It is static, so all tests in
    /// the process share one slot.
    /// </summary>
    static PlayerData_Attributes s_table;

    // What Room changed in the process-wide game, given back after the test.
    public static void Leave()
    {
        // With on false, every pair among the six fighter layers collides again. The table is put
        // back only while a PlayerAttributes instance exists.
        Layers(false);
        if (PlayerAttributes.Instance != null)
            PlayerAttributes.Instance.AttributeData = s_table;
    }

    // The project's layer matrix for fighters (bodies collide with the world only; attacks meet defenses, a
    // fighter's reach meets interactables), or everything colliding again as the other tests expect.
    public static void Layers(bool on)
    {
        // Traced with on true: Body–Attack gives ignore = true, while Attack–Defense and
        // Defense–Attack give false, so attack triggers meet defenses. Detect–Interactables
        // likewise gives false. Pairs with layers outside this list, such as Ground, keep their
        // setting.
        int[] layers = { Body, Defense, Attack, Detect, Interactables, Passive };
        foreach (int a in layers)
            foreach (int b in layers)
                Physics.IgnoreLayerCollision(a, b, on && !(a == Attack && b == Defense || a == Defense && b == Attack
                    || a == Detect && b == Interactables || a == Interactables && b == Detect));
    }

    // A girl's prefab as the boot's PlayerManager holds it.
    internal static GameObject Girl(PlayerCharacters girl)
    {
        // The enum's integer value indexes the _playerPrefabs array, so PlayerCharacters order has
        // to match the array. A value past its end throws.
        return ((GameObject[])Game.Get(PlayerManager.Instance, "_playerPrefabs"))[(int)girl];
    }

    // A girl from the boot's PlayerManager prefabs, placed in the room; moves given replace her own.
    public static Player Player(string className = "Kyoko", Vector3 position = default, CharacterDescription moves = null)
    {
        // Enum.Parse throws for a name that is not a PlayerCharacters member. Moves are replaced
        // on the instance through Boot.Reactions, not on the boot's prefab.
        Player player = Object.Instantiate(Girl(System.Enum.Parse<PlayerCharacters>(className)), position, Quaternion.identity).GetComponent<Player>();
        if (moves != null)
            player.CharacterDescription = Boot.Reactions(moves, className);
        // The player placed in the room is the one the PlayerManager takes (SwapWithDebugPlayers).
        PlayerManager.Instance.Players[0] = player;
        return player;
    }

    /// <summary>
    /// Components and fields are set on the prefab from Boot.Fighter before Instantiate, so the
    /// clone at position carries them all. With bEnableAIChangeState false, the tests move it
    /// themselves through DoAttack, Facing and its position. It gets its nav agent, a body weapon
    /// and a fresh AISetting.
    /// </summary>
    public static EnemyEnitity Enemy(string className = "Cheerleader", Vector3 position = default, CharacterDescription moves = null)
    {
        GameObject prefab = Boot.Fighter(className, TeamType.Enemy);
        prefab.AddComponent<EnemyInput>();
        EnemyNavMeshAgent agent = prefab.AddComponent<EnemyNavMeshAgent>();
        EnemyEnitity enemy = Boot.Finish(prefab, prefab.AddComponent<EnemyEnitity>(), className, moves);
        enemy.bEnableAIChangeState = false;
        enemy.mNavMeshAgent = agent;
        BodyWeapon(prefab, enemy, className);
        enemy._AISetting = ScriptableObject.CreateInstance<AISetting>();
        return Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<EnemyEnitity>();
    }

    // A weapon lying in the room as its prefab holds it: body, sprite, shadow, an Interactables trigger to be
    // picked up by and an attack trigger that is live while it flies; its data asset gives uses and damage.
    public static T Weapon<T>(string name, int uses, int damage, Vector3 position, float gravityScale = 0.2f) where T : Weapon
    {
        // The swing and thrown damage infos carry the same damage, so a 30-damage bat takes 30 off
        // per hit whether swung or thrown. The break hit in the bat test doubles it.
        Data_WeaponItem_OOS data = ScriptableObject.CreateInstance<Data_WeaponItem_OOS>();
        data.name = name;
        data.WeaponType = WeaponType.OneHanded;
        data.WeaponCategory = WeaponCategory.Hardware;
        data.WeaponUses = uses;
        data.WeaponAnimationNamePrefix = name;
        data.WeaponVelocity = 12f;
        data.WeaponGravityScale = gravityScale;
        data._DamageInfo = new DamageInfo(null, damage, 10f);
        data._DamageInfo_Thrown = new DamageInfo(null, damage, 10f);
        // The prefab stays where WeaponPrefab left it. A clone placed at position is returned
        // through its T component.
        return Object.Instantiate(WeaponPrefab<T>(name, data, false), position, Quaternion.identity).GetComponent<T>();
    }

    /// <summary>
    /// The body box is 0.6 wide and 0.2 high, centred at y = 0.1, so its bottom rests on the floor
    /// at y = 0. data may be null: BodyWeapon passes null and gives its data asset to the
    /// controller instead.
    /// </summary>
    internal static GameObject WeaponPrefab<T>(string name, Data_WeaponItem data, bool heavy) where T : Weapon
    {
        GameObject prefab = PlayerLoopDriver.CreatePrefab(name);
        prefab.layer = Body;
        prefab.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
        BoxCollider body = prefab.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.1f, 0f);
        body.size = new Vector3(0.6f, 0.2f, 0.2f);
        prefab.AddComponent<Animator>();
        prefab.AddComponent<Team>().TeamType = TeamType.None;
        GameObject sprite = Child(prefab, "Sprite");
        sprite.AddComponent<RalleLio.SpriteComponent>().sprite = new Sprite();
        GameObject interact = Child(prefab, "Interact");
        interact.layer = Interactables;
        // The Interactables box spans y 0 to 0.6 around the weapon, which is what a fighter's
        // Detect reach meets under Layers(true).
        BoxCollider interactBox = Trigger(interact, new Vector3(0f, 0.3f, 0f), new Vector3(0.8f, 0.6f, 0.6f));
        GameObject attack = Child(prefab, "Attack");
        attack.layer = Attack;
        BoxCollider attackBox = Trigger(attack, new Vector3(0f, 0.2f, 0f), new Vector3(0.7f, 0.4f, 0.3f));
        // A disabled collider reports no trigger contacts, so a weapon lying on the floor starts
        // with no live attack box.
        attackBox.enabled = false;

        T weapon = prefab.AddComponent<T>();
        weapon.IsHeavy = heavy;
        Game.Set(weapon, "_weaponData", data);
        Game.Set(weapon, "_spriteComponent", sprite.GetComponent<RalleLio.SpriteComponent>());
        Game.Set(weapon, "_interactiveCollider", interactBox);
        Game.Set(weapon, "_attackCollider", attackBox);
        Game.Set(weapon, "_avatar", sprite.transform);
        // A separate prefab named after the weapon plus "Shards" is made for the break effect, and
        // the break sound is given as an event path.
        weapon._vfx_OnBreak = PlayerLoopDriver.CreatePrefab(name + "Shards");
        weapon._sfx_OnBreak = "event:/SFX/weapons/break";
        return prefab;
    }

    // A knocked-down enemy can be picked up as a weapon: the enemy prefab holds a Weapon_EnemyBody_Controller
    // child (switched on while it lies) that hands the player a Weapon_EnemyBody carrying its body.
    static void BodyWeapon(GameObject prefab, EnemyEnitity enemy, string className)
    {
        // The grip starts inactive. Passive meets none of the six fighter layers under
        // Layers(true), while its Interact child on Interactables meets Detect.
        GameObject grip = Child(prefab, "BodyWeapon");
        grip.SetActive(false);
        grip.layer = Passive;
        // A kinematic rigidbody is not moved by physics, so the grip is not knocked off the body.
        grip.AddComponent<Rigidbody>().isKinematic = true;
        Trigger(grip, new Vector3(0f, 0.2f, 0f), new Vector3(1f, 0.4f, 0.4f));
        GameObject reach = Child(grip, "Interact");
        reach.layer = Interactables;
        BoxCollider reachBox = Trigger(reach, new Vector3(0f, 0.3f, 0f), new Vector3(1.2f, 0.6f, 0.6f));
        // _TimeUntilJump is 2. The carry test holds the second enemy for up to 120 ticks, waiting
        // for her hands to empty.
        Data_WeaponItem_THS_Human data = ScriptableObject.CreateInstance<Data_WeaponItem_THS_Human>();
        data.name = className + "Body";
        data.WeaponType = WeaponType.TwoHanded;
        data.WeaponAnimationNamePrefix = className + "Body";
        data._TimeUntilJump = 2f;
        // All three damage infos carry zero damage. A thrown body reacts Blownback both standing
        // and in the air, the state the carry test checks two ticks after the throw.
        data._DamageInfoWhenThrown = new DamageInfo(null, 0, 0f);
        data._DamageInfoWhenThrown.StandReaction.ReactionType = ReactionType.Blownback;
        data._DamageInfoWhenThrown.InAirReaction.ReactionType = ReactionType.Blownback;
        data._DamageInfoWhenKnockOut = new DamageInfo(null, 0, 0f);
        data._DamageInfoWhenDropped = new DamageInfo(null, 0, 0f);
        Weapon_EnemyBody_Controller controller = grip.AddComponent<Weapon_EnemyBody_Controller>();
        controller.myCombatEntity = enemy;
        controller.IsHeavy = true;
        // _PrefabToUse is a heavy Weapon_EnemyBody prefab named after the class with null data.
        // The data asset and the reach box go on the controller.
        controller._PrefabToUse = WeaponPrefab<Weapon_EnemyBody>(className + "Body", null, true);
        Game.Set(controller, "_weaponData", data);
        Game.Set(controller, "_interactiveCollider", reachBox);
    }

    /// <summary>
    /// SetParent with worldPositionStays false leaves the child's local position at zero. Each
    /// child therefore sits at its parent's origin, and the centres passed to Trigger are measured
    /// from there.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Every trigger box in WeaponPrefab and BodyWeapon is made through Boot.Trigger.
    /// </summary>
    internal static BoxCollider Trigger(GameObject go, Vector3 center, Vector3 size) => Boot.Trigger(go, center, size);

    // The character's moves asset: the named MoveDescriptions with their damage and combo links.
    public static CharacterDescription Moves(string className, params MoveDescription[] moves) => Boot.Moves(moves);

    /// <summary>
    /// Move and Move&lt;T&gt; pass name, damage and reaction to Boot.Move. The generic form lets
    /// the grab test make a ThrowMoveDescription.
    /// </summary>
    public static MoveDescription Move(string name, int damage, ReactionType reaction = ReactionType.Normal) => Boot.Move<MoveDescription>(name, damage, reaction);

    public static T Move<T>(string name, int damage, ReactionType reaction = ReactionType.Normal) where T : MoveDescription => Boot.Move<T>(name, damage, reaction);

    /// <summary>
    /// Link records that this input from the first move leads to the second. In the combo test,
    /// Quick from KyokoIdle gives KyokoQuick1, and Quick again gives KyokoQuick2.
    /// </summary>
    public static ComboMove Link(MoveDescription from, MoveDescription to, ComboInputs input) => Boot.Link(from, to, input);

    // The attack collider that the animation switches on at the hit frame.
    public static void Hitbox(CombatEntity fighter, bool on)
    {
        // Transform.Find looks at direct children and returns null when no child has the name, so
        // a fighter without an AttackCollider child throws here. Tests switch it on for two ticks
        // around each expected hit.
        fighter.transform.Find("AttackCollider").GetComponent<Collider>().enabled = on;
    }
}

public class CombatTests : System.IDisposable
{
    /// <summary>
    /// xUnit makes a new CombatTests for each test and calls Dispose after it, so Leave runs after
    /// every test whether it passed or failed.
    /// </summary>
    public void Dispose()
    {
        Actors.Leave();
    }

    /// <summary>
    /// Input is written into Rewired player 0 through SetButton and SetAxis. An axis left set stays
    /// held across ticks.
    /// </summary>
    static Rewired.Player Pad { get { return ReInput.players.GetPlayer(0); } }

    /// <summary>
    /// The button is held for frames ticks, then released with one more tick so the release is read
    /// before the next step. Press("Jump") therefore takes two ticks, and a following Press starts
    /// from a released button.
    /// </summary>
    static void Press(string button, int frames = 1)
    {
        Pad.SetButton(button, true);
        PlayerLoopDriver.Tick(frames);
        Pad.SetButton(button, false);
        PlayerLoopDriver.Tick(1);
    }

    [Fact]
    public void ThePadWalksRunsAndJumpsThePlayer()
    {
        Actors.Room();
        Player kyoko = Actors.Player();
        // Ten ticks let her settle onto the floor and into idle before any input.
        PlayerLoopDriver.Tick(10);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());
        Assert.True(kyoko.IsGrounded);

        float x = kyoko.transform.position.x;
        Pad.SetAxis("MoveHorizontal", 1f);
        PlayerLoopDriver.Tick(30);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerWalk>());
        // walked holds her distance over 30 held ticks, which must exceed 0.5 and is kept to
        // compare with the run.
        float walked = kyoko.transform.position.x - x;
        Assert.True(walked > 0.5f);

        // A double tap runs: faster than the walk.
        Pad.SetAxis("MoveHorizontal", 0f);
        // Two taps within eight ticks: 2 ticks off, 2 on, 2 off, 2 on.
        PlayerLoopDriver.Tick(2);
        Pad.SetAxis("MoveHorizontal", 1f);
        PlayerLoopDriver.Tick(2);
        Pad.SetAxis("MoveHorizontal", 0f);
        PlayerLoopDriver.Tick(2);
        Pad.SetAxis("MoveHorizontal", 1f);
        PlayerLoopDriver.Tick(2);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerRun>());
        x = kyoko.transform.position.x;
        PlayerLoopDriver.Tick(30);
        // The same 30 ticks of running must cover more ground than the walk did.
        Assert.True(kyoko.transform.position.x - x > walked);
        Pad.SetAxis("MoveHorizontal", 0f);
        PlayerLoopDriver.Tick(5);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());

        Press("Jump");
        // Press takes two ticks, so she is in PlayerJump right after it. Five ticks later she is
        // off the ground and above y = 0.5.
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerJump>());
        PlayerLoopDriver.Tick(5);
        Assert.False(kyoko.IsGrounded);
        Assert.True(kyoko.transform.position.y > 0.5f);
        bool fell = false;
        // The loop runs up to 120 ticks until she is idle. fell records whether PlayerFall
        // appeared on any tick, since the checks after the loop only see where she ended.
        for (int i = 0; i < 120 && !kyoko.Fsm.IsCurrentState<PlayerIdle>(); i++)
        {
            PlayerLoopDriver.Tick(1);
            fell |= kyoko.Fsm.IsCurrentState<PlayerFall>();
        }
        Assert.True(fell);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());
        Assert.True(kyoko.IsGrounded);
        Assert.InRange(kyoko.transform.position.y, -0.05f, 0.05f);
    }

    [Fact]
    public void JumpingAgainstAWallWallJumpsAway()
    {
        Actors.Room();
        GameObject wall = new GameObject("Wall");
        wall.layer = Actors.Ground;
        wall.transform.position = new Vector3(1f, 2f, 0f);
        wall.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 4f);
        // Standing against the wall (its left face at x = 0.5; her body is 0.5 wide).
        Player kyoko = Actors.Player(position: new Vector3(0.245f, 0f, 0f));
        PlayerLoopDriver.Tick(10);

        // Holding right into the wall while jumping, then waiting up to 60 ticks for PlayerFall,
        // leaves her against the wall where CanWallJump holds. A second jump then starts
        // PlayerWallJumpIntro.
        Pad.SetAxis("MoveHorizontal", 1f);
        Press("Jump");
        for (int i = 0; i < 60 && !kyoko.Fsm.IsCurrentState<PlayerFall>(); i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(kyoko.SideCollision.CanWallJump());
        Press("Jump");
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerWallJumpIntro>());
        PlayerLoopDriver.Tick(70);
        // After 70 ticks she is in PlayerWallJump or has just left it. x < 0, from a start of
        // 0.245, shows she went away from the wall.
        Assert.True(kyoko.Fsm.IsPreviousState<PlayerWallJump>() || kyoko.Fsm.IsCurrentState<PlayerWallJump>());
        Assert.True(kyoko.transform.position.x < 0f);
    }

    [Fact]
    public void QuickHeavyAndSpecialStartAttacksAndQuickChainsTheCombo()
    {
        Actors.Room();
        // In this move set, Quick, Heavy and Special each start from KyokoIdle, and only Quick
        // chains from KyokoQuick1 to KyokoQuick2.
        MoveDescription idle = Actors.Move("KyokoIdle", 0);
        MoveDescription quick1 = Actors.Move("KyokoQuick1", 20);
        MoveDescription quick2 = Actors.Move("KyokoQuick2", 30);
        MoveDescription heavy = Actors.Move("KyokoHeavy", 40, ReactionType.Knockdown);
        MoveDescription special = Actors.Move("KyokoSpecial", 50, ReactionType.Blownback);
        special.SpecialCost = 25f;
        Actors.Link(idle, quick1, ComboInputs.Quick);
        Actors.Link(quick1, quick2, ComboInputs.Quick);
        Actors.Link(idle, heavy, ComboInputs.Heavy);
        Actors.Link(idle, special, ComboInputs.Special);
        Player kyoko = Actors.Player(moves: Actors.Moves("Kyoko", idle, quick1, quick2, heavy, special));
        PlayerLoopDriver.Tick(10);

        Press("QuickAttack");
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerAttack>());
        Assert.Same(quick1, kyoko.CurrentMove);
        // A second press ten ticks into KyokoQuick1 chains to KyokoQuick2. After 70 more ticks the
        // combo has ended back in idle.
        PlayerLoopDriver.Tick(10);
        Press("QuickAttack");
        Assert.Same(quick2, kyoko.CurrentMove);
        PlayerLoopDriver.Tick(70);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());

        Press("HeavyAttack");
        Assert.Same(heavy, kyoko.CurrentMove);
        PlayerLoopDriver.Tick(70);

        // Special is set to 100, and KyokoSpecial's SpecialCost of 25 leaves 75 once it starts.
        kyoko.Special = 100;
        Press("SpecialAttack");
        Assert.Same(special, kyoko.CurrentMove);
        Assert.Equal(75, kyoko.Special);
    }

    [Fact]
    public void BlockHoldsTheGuardAndADoubleTapDownDodges()
    {
        Actors.Room();
        Player kyoko = Actors.Player();
        PlayerLoopDriver.Tick(10);

        // Holding Block for 3 ticks puts her in PlayerBlock. Releasing it for 3 ticks returns her
        // to idle with IsBlocking false.
        Pad.SetButton("Block", true);
        PlayerLoopDriver.Tick(3);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerBlock>());
        Assert.True(kyoko.IsBlocking);
        Pad.SetButton("Block", false);
        PlayerLoopDriver.Tick(3);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());
        Assert.False(kyoko.IsBlocking);

        float z = kyoko.transform.position.z;
        // Down is double-tapped: -1 for 2 ticks, 0 for 2, then -1 for 2. The dodge then moves her
        // more than 0.1 toward negative z within ten ticks.
        Pad.SetAxis("MoveVertical", -1f);
        PlayerLoopDriver.Tick(2);
        Pad.SetAxis("MoveVertical", 0f);
        PlayerLoopDriver.Tick(2);
        Pad.SetAxis("MoveVertical", -1f);
        PlayerLoopDriver.Tick(2);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerDodge>());
        Pad.SetAxis("MoveVertical", 0f);
        PlayerLoopDriver.Tick(10);
        Assert.True(kyoko.transform.position.z < z - 0.1f);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());
    }

    // Her attack collider overlaps the enemy's DefenseCollider: ValidateHit → DamageEvent takes the move's damage
    // off its Stamina, it gets hit and she pauses on the hit (hitstop); an equipped Damage10x makes it ten-fold.
    [Fact]
    public void AnAttackOverlappingAnEnemyDamagesItAndItGetsHit()
    {
        Actors.Room();
        MoveDescription idle = Actors.Move("KyokoIdle", 0);
        MoveDescription quick = Actors.Move("KyokoQuick1", 20);
        Actors.Link(idle, quick, ComboInputs.Quick);
        Player kyoko = Actors.Player(moves: Actors.Moves("Kyoko", idle, quick));
        // The enemy stands 0.9 to her right, the distance these tests use for her attack box to
        // meet its defense.
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(0.9f, 0f, 0f));
        PlayerLoopDriver.Tick(10);
        int stamina = enemy.Stamina;
        Assert.True(stamina > 0);
        // Equips belongs to the process-wide PlayerAttributes. The finally clears slot 0 so later
        // tests' damage is not multiplied.
        Data_EquipItem[] equips = PlayerAttributes.Instance.Players[(int)PlayerCharacters.Kyoko].Equips;
        try
        {
            Press("QuickAttack");
            Actors.Hitbox(kyoko, true);
            PlayerLoopDriver.Tick(2);
            Actors.Hitbox(kyoko, false);
            // 20 is KyokoQuick1's damage, taken off the stamina recorded before the hit.
            Assert.Equal(stamina - 20, enemy.Stamina);
            Assert.True(enemy.Fsm.IsCurrentState<EnemyGetHit>());
            Assert.True(kyoko.PauseOnHit.IsPaused);
            PlayerLoopDriver.Tick(70);

            Data_EquipItem charm = ScriptableObject.CreateInstance<Data_EquipItem>();
            Game.Set(charm, "_equipEffect", EquipEffect.Damage10x_15PercSpeed);
            equips[0] = charm;
            // The enemy is put back at x = 0.9 before the second hit.
            enemy.transform.position = new Vector3(0.9f, 0f, 0f);
            PlayerLoopDriver.Tick(2);
            Press("QuickAttack");
            Actors.Hitbox(kyoko, true);
            PlayerLoopDriver.Tick(2);
            Actors.Hitbox(kyoko, false);
            // With the charm in slot 0, the 20-damage move takes 200, so the total is the start
            // minus 20 minus 200.
            Assert.Equal(stamina - 20 - 200, enemy.Stamina);
        }
        finally
        {
            equips[0] = null;
        }
    }

    [Fact]
    public void WalkingIntoAStunnedEnemyGrabsItAndHeavyThrowsIt()
    {
        Actors.Room();
        MoveDescription idle = Actors.Move("KyokoIdle", 0);
        MoveDescription stunner = Actors.Move("KyokoQuick1", 10);
        // A 10-damage hit with StunAmount 80. The test then waits up to 180 ticks for IsGroggy.
        stunner.DamageInfo.StunAmount = 80f;
        MoveDescription masterIdle = Actors.Move("KyokoMasterIdle", 0);
        ThrowMoveDescription toss = Actors.Move<ThrowMoveDescription>("KyokoMasterThrow", 0, ReactionType.Knockdown);
        toss.SlaveMoveName = "SlaveThrow";
        toss._DamageToSlaveOnThrowLaunch = 60;
        Actors.Link(idle, stunner, ComboInputs.Quick);
        Actors.Link(masterIdle, toss, ComboInputs.Heavy);
        Player kyoko = Actors.Player(moves: Actors.Moves("Kyoko", idle, stunner, masterIdle, toss));
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(0.9f, 0f, 0f));
        PlayerLoopDriver.Tick(10);

        // A stunning hit leaves it groggy.
        Press("QuickAttack");
        Actors.Hitbox(kyoko, true);
        PlayerLoopDriver.Tick(2);
        Actors.Hitbox(kyoko, false);
        for (int i = 0; i < 180 && !enemy.IsGroggy; i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(enemy.IsGroggy);
        // Stamina is recorded after the stun, so the throw's 60 is measured on its own.
        int stamina = enemy.Stamina;

        // She walks into it: her throw box meets its body and she holds it.
        Pad.SetAxis("MoveHorizontal", 1f);
        for (int i = 0; i < 60 && !kyoko.Fsm.IsCurrentState<PlayerMasterIdle>(); i++)
            PlayerLoopDriver.Tick(1);
        Pad.SetAxis("MoveHorizontal", 0f);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerMasterIdle>());
        Assert.True(enemy.Fsm.IsCurrentState<EnemySlaveIdle>());
        Assert.Same(enemy, kyoko.Puppet.Slave);

        Press("HeavyAttack");
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerMasterThrow>());
        Assert.True(enemy.Fsm.IsCurrentState<EnemySlaveThrow>());
        // ThrowLaunch is called directly. Its _DamageToSlaveOnThrowLaunch of 60 comes off the
        // recorded stamina, and her hold ends.
        enemy.ThrowLaunch();
        Assert.Equal(stamina - 60, enemy.Stamina);
        Assert.False(kyoko.Puppet.IsMaster);
        PlayerLoopDriver.Tick(90);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());
    }

    // The enemy swings at her: the same hit path the other way, with the difficulty rules on the damage.
    [Fact]
    public void AnEnemyAttackHitsThePlayerHarderOnHardAndFromAToughEnemy()
    {
        Actors.Room();
        MoveDescription punch = Actors.Move("CheerleaderPunch", 50);
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(0.9f, 0f, 0f), moves: Actors.Moves("Cheerleader", punch));
        Player kyoko = Actors.Player();
        PlayerLoopDriver.Tick(10);
        // Turned left, the enemy at x = 0.9 faces her at x = 0.
        enemy.Facing.FaceLeft();
        int stamina = kyoko.Stamina;

        // swing starts the punch through DoAttack, opens the hitbox for two ticks, waits 90 ticks
        // for her to recover, and returns the stamina she lost.
        System.Func<int> swing = () =>
        {
            int before = kyoko.Stamina;
            enemy.DoAttack(new ComboMove { ToMove = punch });
            PlayerLoopDriver.Tick(1);
            Assert.True(enemy.Fsm.IsCurrentState<EnemyAttack>());
            Actors.Hitbox(enemy, true);
            PlayerLoopDriver.Tick(2);
            Actors.Hitbox(enemy, false);
            Assert.True(kyoko.Fsm.IsCurrentState<PlayerGetHit>());
            PlayerLoopDriver.Tick(90);
            return before - kyoko.Stamina;
        };

        // On Normal difficulty the punch's 50 lands unchanged.
        Assert.Equal(50, swing());
        // GlobalSettings is process-wide, so the finally puts difficulty back to Normal for later
        // tests.
        GlobalSettings.instance.SetGameDifficulty(GameDifficulties.Hard);
        try
        {
            // 50 x 1.2f is a hair over 60 in floats and the damage rounds up (CeilToInt).
            Assert.Equal(61, swing());
            // A Tough enemy adds half its base damage: 60.000002 + 25 is 85 in floats.
            enemy._DifficultyType = EnemyEnitity.enumDifficultyType.Tough;
            Assert.Equal(85, swing());
        }
        finally
        {
            GlobalSettings.instance.SetGameDifficulty(GameDifficulties.Normal);
        }
    }

    // Each move's reaction plays on the enemy: a knockdown, a blowback that bounces off a wall; a blocking
    // enemy takes the block path (no damage) and a ForceStun hit leaves it groggy at once.
    [Fact]
    public void HitsPlayTheirReactionsAndABlockTakesNoDamage()
    {
        Actors.Room();
        GameObject wall = new GameObject("Wall");
        // The wall's left face is at x = 2.5. The special's push of (20, 2) drives the enemy into
        // it, and the test waits up to 60 ticks for EnemyWallHitIntro.
        wall.layer = Actors.Ground;
        wall.transform.position = new Vector3(3f, 2f, 0f);
        wall.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 4f);
        MoveDescription idle = Actors.Move("KyokoIdle", 0);
        MoveDescription heavy = Actors.Move("KyokoHeavy", 40, ReactionType.Knockdown);
        heavy.DamageInfo.StandReaction.PushImpulse = new Vector2(2f, 6f);
        MoveDescription special = Actors.Move("KyokoSpecial", 30, ReactionType.Blownback);
        special.DamageInfo.StandReaction.PushImpulse = new Vector2(20f, 2f);
        MoveDescription quick = Actors.Move("KyokoQuick1", 20);
        quick.DamageInfo.ForceStun = true;
        Actors.Link(idle, heavy, ComboInputs.Heavy);
        Actors.Link(idle, special, ComboInputs.Special);
        Actors.Link(idle, quick, ComboInputs.Quick);
        Player kyoko = Actors.Player(moves: Actors.Moves("Kyoko", idle, heavy, special, quick));
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(0.9f, 0f, 0f));
        PlayerLoopDriver.Tick(10);
        // Special 100 lets the special start. full is the enemy's stamina before any hit.
        kyoko.Special = 100;
        int full = enemy.Stamina;

        // hit presses one attack button and opens her hitbox for two ticks, the same hit path as
        // the other tests.
        System.Action<string> hit = button =>
        {
            Press(button);
            Actors.Hitbox(kyoko, true);
            PlayerLoopDriver.Tick(2);
            Actors.Hitbox(kyoko, false);
        };

        hit("HeavyAttack");
        Assert.True(enemy.Fsm.IsCurrentState<EnemyKnockdown>());
        Assert.Equal(full - 40, enemy.Stamina);
        // The test waits up to 300 ticks for the enemy to stand, then puts her 0.9 to its left
        // again.
        for (int i = 0; i < 300 && !enemy.Fsm.IsCurrentState<EnemyIdle>(); i++)
            PlayerLoopDriver.Tick(1);
        Assert.True(enemy.Fsm.IsCurrentState<EnemyIdle>());
        kyoko.transform.position = enemy.transform.position - new Vector3(0.9f, 0f, 0f);
        PlayerLoopDriver.Tick(70);

        hit("SpecialAttack");
        Assert.True(enemy.Fsm.IsCurrentState<EnemyBlownback>());
        bool bounced = false;
        for (int i = 0; i < 60 && !bounced; i++)
        {
            PlayerLoopDriver.Tick(1);
            bounced = enemy.Fsm.IsCurrentState<EnemyWallHitIntro>();
        }
        Assert.True(bounced);
        for (int i = 0; i < 400 && !enemy.Fsm.IsCurrentState<EnemyIdle>(); i++)
            PlayerLoopDriver.Tick(1);
        kyoko.transform.position = enemy.transform.position - new Vector3(0.9f, 0f, 0f);
        // Facing left, the enemy faces her, as the guard path needs.
        enemy.Facing.FaceLeft();
        PlayerLoopDriver.Tick(70);

        int stamina = enemy.Stamina;
        // With antiInfinite._doBlocking set, the quick hit takes no stamina and does not send it
        // to EnemyGetHit.
        enemy.antiInfinite._doBlocking = true;
        hit("QuickAttack");
        Assert.Equal(stamina, enemy.Stamina);
        Assert.False(enemy.Fsm.IsCurrentState<EnemyGetHit>());
        PlayerLoopDriver.Tick(70);
        kyoko.transform.position = enemy.transform.position - new Vector3(0.9f, 0f, 0f);
        PlayerLoopDriver.Tick(5);

        // This quick has ForceStun. It takes its 20 off the stamina recorded before the block and
        // leaves the enemy groggy within 70 ticks.
        hit("QuickAttack");
        Assert.Equal(stamina - 20, enemy.Stamina);
        PlayerLoopDriver.Tick(70);
        Assert.True(enemy.IsGroggy);
    }

    // She picks a bat up (Interact), swings it at an enemy: each hit uses it up, the last one breaks it.
    [Fact]
    public void APickedUpWeaponSwingsUntilItBreaks()
    {
        Actors.Room();
        // A bat with 2 uses and 30 damage, 0.3 from her start, so she is in interact range after
        // ten ticks.
        Weapon_OneHanded bat = Actors.Weapon<Weapon_OneHanded>("Bat", 2, 30, new Vector3(0.3f, 0f, 0f));
        Player kyoko = Actors.Player(moves: Actors.Moves("Kyoko", Actors.Move("KyokoLightObjectSwing", 0)));
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(0.9f, 0f, 0f));
        PlayerLoopDriver.Tick(10);
        Assert.True(kyoko.CombatInput.InInteractRange);

        // With a weapon in range, QuickAttack starts PlayerPickupObject instead of an attack.
        // AttachPickup is then called directly.
        Press("QuickAttack");
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerPickupObject>());
        Assert.Same(bat, kyoko.PickupObject);
        kyoko.AttachPickup();
        PlayerLoopDriver.Tick(70);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerObjectCarryIdle>());

        // swing attacks once with the bat, then puts the enemy back 0.9 in front of her, so each
        // swing meets it.
        System.Func<int> swing = () =>
        {
            int before = enemy.Stamina;
            Press("QuickAttack");
            Assert.True(kyoko.Fsm.IsCurrentState<PlayerObjectSwing>());
            Actors.Hitbox(kyoko, true);
            PlayerLoopDriver.Tick(2);
            Actors.Hitbox(kyoko, false);
            PlayerLoopDriver.Tick(70);
            enemy.transform.position = kyoko.transform.position + new Vector3(0.9f, 0f, 0f);
            PlayerLoopDriver.Tick(70);
            return before - enemy.Stamina;
        };

        Assert.Equal(30, swing());
        // Two uses minus one hit leaves 1.
        Assert.Equal(1f, bat.GetWeaponUsesLeft());
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerObjectCarryIdle>());
        // The last use breaks it, and the breaking hit lands twice as hard.
        Assert.Equal(60, swing());
        // Unity's == is true against null for a destroyed object, which is how the broken bat is
        // checked.
        Assert.True(bat == null);
        Assert.Null(kyoko.PickupObject);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerIdle>());
    }

    // A held useable that keeps hardware from breaking keeps the bat whole: its uses stay.
    [Fact]
    public void AHeldNoBreakEffectKeepsTheWeaponWhole()
    {
        Actors.Room();
        // A pipe with one use, so its first hit is its last, as with the bat's final swing.
        Weapon_OneHanded pipe = Actors.Weapon<Weapon_OneHanded>("Pipe", 1, 30, new Vector3(0.3f, 0f, 0f));
        Player kyoko = Actors.Player(moves: Actors.Moves("Kyoko", Actors.Move("KyokoLightObjectSwing", 0)));
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(0.9f, 0f, 0f));
        Data_InventoryItem gloves = ScriptableObject.CreateInstance<Data_InventoryItem>();
        Game.Set(gloves, "_useableHelfEffect", UseableHeldEffect.ConstructionNoBreak);
        // These are the useables of inventory 0. The gloves are added for this test and removed in
        // the finally.
        System.Collections.Generic.List<Data_Item> held = PlayerGlobalInventory.instance.PlayerInventories[0].UseablesInventory.Items;
        held.Add(gloves);
        try
        {
            PlayerLoopDriver.Tick(10);
            Press("QuickAttack");
            kyoko.AttachPickup();
            PlayerLoopDriver.Tick(70);
            int stamina = enemy.Stamina;
            Press("QuickAttack");
            Actors.Hitbox(kyoko, true);
            PlayerLoopDriver.Tick(2);
            Actors.Hitbox(kyoko, false);
            PlayerLoopDriver.Tick(70);
            Assert.Equal(stamina - 30, enemy.Stamina);
            Assert.Equal(1f, pipe.GetWeaponUsesLeft());
            Assert.Same(pipe, kyoko.PickupObject);
        }
        finally
        {
            held.Remove(gloves);
        }
    }

    /// <summary>
    /// A weapon has to be in her interact range: QuickAttack must start PlayerPickupObject, then
    /// AttachPickup and 70 ticks leave her carrying it.
    /// </summary>
    static void PickUp(Player player)
    {
        Press("QuickAttack");
        Assert.True(player.Fsm.IsCurrentState<PlayerPickupObject>());
        player.AttachPickup();
        PlayerLoopDriver.Tick(70);
    }

    // Heavy throws what she holds: the bat flies, hits the enemy down the room and drops to the floor;
    // a boomerang thrown the same way comes back past her.
    [Fact]
    public void AThrownWeaponFliesHitsAndDropsAndABoomerangReturns()
    {
        Actors.Room();
        // A bat with 3 uses and 40 damage, thrown at an enemy 3 units away.
        Weapon_OneHanded bat = Actors.Weapon<Weapon_OneHanded>("Bat", 3, 40, new Vector3(0.3f, 0f, 0f));
        Player kyoko = Actors.Player();
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(3f, 0f, 0f));
        PlayerLoopDriver.Tick(10);
        PickUp(kyoko);
        int stamina = enemy.Stamina;
        Press("HeavyAttack");
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerObjectThrow>());
        // ThrowPickup is called directly, which empties her hands. Three ticks later the bat is
        // past x = 0.5.
        kyoko.ThrowPickup();
        Assert.Null(kyoko.PickupObject);
        PlayerLoopDriver.Tick(3);
        Assert.True(bat.transform.position.x > 0.5f);
        // The test waits up to 60 ticks for the hit that takes the thrown 40.
        for (int i = 0; i < 60 && enemy.Stamina == stamina; i++)
            PlayerLoopDriver.Tick(1);
        Assert.Equal(stamina - 40, enemy.Stamina);
        // After 120 ticks the bat is on the floor with no owner, short of x = 4.
        PlayerLoopDriver.Tick(120);
        Assert.True(bat.IsGrounded);
        Assert.False(bat.HasOwner());
        Assert.True(bat.transform.position.x < 4f);

        // Gravity scale 0 keeps it level in flight, and _ReverseAcceleration of 15 turns it back.
        Weapon_OneHanded_Boomerang boomerang = Actors.Weapon<Weapon_OneHanded_Boomerang>("Boomerang", 3, 20, kyoko.transform.position + new Vector3(0.3f, 0f, 0f), 0f);
        Game.Set(boomerang, "_ReverseAcceleration", 15f);
        PlayerLoopDriver.Tick(70);
        PickUp(kyoko);
        // Moving her to z = 2 puts the throw two units off the enemy at z = 0, beyond the
        // boomerang's 0.3-deep attack box.
        kyoko.transform.position = new Vector3(kyoko.transform.position.x, 0f, 2f);
        PlayerLoopDriver.Tick(5);
        Press("HeavyAttack");
        kyoko.ThrowPickup();
        float start = kyoko.transform.position.x;
        float farthest = start;
        // The loop stops when the boomerang moves back (velocity x below 0) within 1.2 of her
        // start. farthest must have passed start + 2.
        for (int i = 0; i < 120 && !(boomerang.Rigidbody.velocity.x < 0f && boomerang.transform.position.x < start + 1.2f); i++)
        {
            PlayerLoopDriver.Tick(1);
            farthest = Mathf.Max(farthest, boomerang.transform.position.x);
        }
        Assert.True(farthest > start + 2f);
        // On its way back she raises her guard just in time and catches it.
        Pad.SetButton("Block", true);
        PlayerLoopDriver.Tick(10);
        Pad.SetButton("Block", false);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerCatchObject>());
        Assert.Same(boomerang, kyoko.PickupObject);
    }

    // A bullet set to go through what it hits flies on past an enemy that blocks it or that it kills; one set to
    // stop goes out.
    [Fact]
    public void APiercingBulletFliesOnPastAnEnemyThatBlocksItOrDies()
    {
        Actors.Room();
        GameObject prefab = BossTests2.Bullet<BulletProjectiles>(PlayerLoopDriver.CreatePrefab("BulletVfx"));
        // Each mode gets a fresh enemy at x = 3.
        foreach (bool piercing in new[] { true, false })
        {
            EnemyEnitity enemy = Actors.Enemy(position: new Vector3(3f, 0f, 0f));
            PlayerLoopDriver.Tick(10);
            BulletProjectiles bullet = Object.Instantiate(prefab).GetComponent<BulletProjectiles>();
            // mDestroyOnHitEntity is the opposite of piercing, so activeSelf after each event
            // should equal piercing.
            Game.Set(bullet, "mDestroyOnHitEntity", !piercing);
            enemy.BlockEvent(bullet.GetDamageInfo(enemy.transform));
            Assert.Equal(piercing, bullet.gameObject.activeSelf);

            bullet = Object.Instantiate(prefab).GetComponent<BulletProjectiles>();
            Game.Set(bullet, "mDestroyOnHitEntity", !piercing);
            // Stamina 1 makes this damage event kill it, which CanDie confirms.
            enemy.Stamina = 1;
            enemy.DamageEvent(bullet.GetDamageInfo(enemy.transform));
            Assert.True(enemy.CanDie());
            Assert.Equal(piercing, bullet.gameObject.activeSelf);
        }
    }

    // A trash can (two-handed, overhead) thrown at an enemy hits it in flight; once it lies on the floor it is
    // harmless to her and she picks it up again.
    [Fact]
    public void AThrownCanHitsInFlightThenLiesHarmlessToPickUpAgain()
    {
        Actors.Room();
        // The can's data is built here instead of through Weapon, because it needs a
        // Data_WeaponItem_THS and a heavy prefab.
        Data_WeaponItem_THS data = ScriptableObject.CreateInstance<Data_WeaponItem_THS>();
        data.WeaponType = WeaponType.TwoHanded;
        data.WeaponUses = 3;
        data.WeaponVelocity = 12f;
        data.WeaponGravityScale = 0.2f;
        data._DamageInfo = new DamageInfo(null, 40, 10f);
        data._DamageInfo_Thrown = new DamageInfo(null, 40, 10f);
        Weapon_TwoHandedOverhead can = Object.Instantiate(Actors.WeaponPrefab<Weapon_TwoHandedOverhead>("TrashCan", data, true),
            new Vector3(0.3f, 0f, 0f), Quaternion.identity).GetComponent<Weapon_TwoHandedOverhead>();
        Player kyoko = Actors.Player();
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(3f, 0f, 0f));
        PlayerLoopDriver.Tick(10);
        PickUp(kyoko);
        Assert.Same(can, kyoko.PickupObject);
        int stamina = enemy.Stamina;
        Press("HeavyAttack");
        kyoko.ThrowPickup();
        for (int i = 0; i < 60 && enemy.Stamina == stamina; i++)
            PlayerLoopDriver.Tick(1);
        Assert.Equal(stamina - 40, enemy.Stamina);
        PlayerLoopDriver.Tick(120);
        Assert.True(can.IsGrounded);

        // She walks right until she is in interact range, for at most 120 ticks, then touches the
        // can for 30 more. Unchanged stamina and no PlayerGetHit show the grounded can no longer
        // hits.
        int mine = kyoko.Stamina;
        Pad.SetAxis("MoveHorizontal", 1f);
        for (int i = 0; i < 120 && !kyoko.CombatInput.InInteractRange; i++)
            PlayerLoopDriver.Tick(1);
        Pad.SetAxis("MoveHorizontal", 0f);
        PlayerLoopDriver.Tick(30);
        Assert.Equal(mine, kyoko.Stamina);
        Assert.False(kyoko.Fsm.IsCurrentState<PlayerGetHit>());
        PickUp(kyoko);
        Assert.Same(can, kyoko.PickupObject);
    }

    // A knocked-down enemy is picked up as a weapon (Weapon_EnemyBody), carried and thrown; another one,
    // held too long, jumps free.
    [Fact]
    public void AKnockedDownEnemyIsCarriedThrownAndJumpsFreeWhenHeldTooLong()
    {
        Actors.Room();
        Data_MovesItem bodyMove = ScriptableObject.CreateInstance<Data_MovesItem>();
        Game.Set(bodyMove, "_itemName", "MOVE_NAME_HUMAN_WEAPON");
        System.Collections.Generic.List<Data_Item> moves = PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerCharacters.Kyoko].MoveInventory.Items;
        // First in the list: the boot's move inventory still holds empty (null) entries after it.
        moves.Insert(0, bodyMove);
        try
        {
            MoveDescription idle = Actors.Move("KyokoIdle", 0);
            MoveDescription heavy = Actors.Move("KyokoHeavy", 10, ReactionType.Knockdown);
            heavy.DamageInfo.StandReaction.PushImpulse = new Vector2(1f, 4f);
            Actors.Link(idle, heavy, ComboInputs.Heavy);
            Player kyoko = Actors.Player(moves: Actors.Moves("Kyoko", idle, heavy));
            EnemyEnitity thug = Actors.Enemy("Thug", new Vector3(0.9f, 0f, 0f));
            // The second Thug stands three units deeper on z, away from the first.
            EnemyEnitity other = Actors.Enemy("Thug", new Vector3(0.9f, 0f, 3f));
            // Both stay down for 5, long enough to be lifted.
            thug._LieDownTime = other._LieDownTime = 5f;
            PlayerLoopDriver.Tick(10);

            // knockDownAndLift knocks the enemy down and waits up to 300 ticks for EnemyLie. It
            // then stands her 0.4 to its left, where Quick picks up its body as a
            // Weapon_EnemyBody.
            System.Action<EnemyEnitity> knockDownAndLift = enemy =>
            {
                kyoko.transform.position = enemy.transform.position - new Vector3(0.9f, 0f, 0f);
                PlayerLoopDriver.Tick(5);
                Press("HeavyAttack");
                Actors.Hitbox(kyoko, true);
                PlayerLoopDriver.Tick(2);
                Actors.Hitbox(kyoko, false);
                for (int i = 0; i < 300 && !enemy.Fsm.IsCurrentState<EnemyLie>(); i++)
                    PlayerLoopDriver.Tick(1);
                Assert.True(enemy.Fsm.IsCurrentState<EnemyLie>());
                kyoko.transform.position = enemy.transform.position - new Vector3(0.4f, 0f, 0f);
                PlayerLoopDriver.Tick(5);
                Press("QuickAttack");
                Assert.True(kyoko.Fsm.IsCurrentState<PlayerPickupObject>());
                Assert.IsType<Weapon_EnemyBody>(kyoko.PickupObject);
                Assert.True(enemy.Fsm.IsCurrentState<EnemyAsWeapon>());
                kyoko.AttachPickup();
                PlayerLoopDriver.Tick(65);
                Assert.True(kyoko.Fsm.IsCurrentState<PlayerObjectCarryIdle>());
            };

            knockDownAndLift(thug);
            // Heavy throws the carried thug. Two ticks later it is Blownback and still above y =
            // -1.
            Press("HeavyAttack");
            Assert.True(kyoko.Fsm.IsCurrentState<PlayerObjectThrow>());
            kyoko.ThrowPickup();
            PlayerLoopDriver.Tick(2);
            Assert.Null(kyoko.PickupObject);
            Assert.True(thug.Fsm.IsCurrentState<EnemyBlownback>());
            Assert.True(thug.transform.position.y > -1f);
            PlayerLoopDriver.Tick(70);

            knockDownAndLift(other);
            // With no input, the test waits up to 120 ticks until her hands are empty. One tick
            // later the freed enemy is in EnemyJump.
            for (int i = 0; i < 120 && kyoko.PickupObject != null; i++)
                PlayerLoopDriver.Tick(1);
            Assert.Null(kyoko.PickupObject);
            PlayerLoopDriver.Tick(1);
            Assert.True(other.Fsm.IsCurrentState<EnemyJump>());
        }
        finally
        {
            moves.Remove(bodyMove);
        }
    }

    // Her held guard, facing the enemy, takes the block path (no damage, the blocked-hit animation); a guard
    // raised just as an armed enemy swings parries it.
    [Fact]
    public void AGuardBlocksAndAFreshGuardParriesAnArmedEnemy()
    {
        Actors.Room();
        MoveDescription punch = Actors.Move("CheerleaderPunch", 50);
        EnemyEnitity enemy = Actors.Enemy(position: new Vector3(0.9f, 0f, 0f), moves: Actors.Moves("Cheerleader", punch));
        Player kyoko = Actors.Player();
        PlayerLoopDriver.Tick(10);
        enemy.Facing.FaceLeft();
        int stamina = kyoko.Stamina;

        // The guard is held 30 ticks before the punch. Unchanged stamina and the KyokoBlockedHit
        // animator state show the block path.
        Pad.SetButton("Block", true);
        PlayerLoopDriver.Tick(30);
        enemy.DoAttack(new ComboMove { ToMove = punch });
        PlayerLoopDriver.Tick(1);
        Actors.Hitbox(enemy, true);
        PlayerLoopDriver.Tick(2);
        Actors.Hitbox(enemy, false);
        Assert.Equal(stamina, kyoko.Stamina);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerBlock>());
        Assert.True(kyoko.Animator.GetCurrentAnimatorStateInfo(0).IsName("KyokoBlockedHit"));
        Pad.SetButton("Block", false);
        PlayerLoopDriver.Tick(70);

        Weapon_OneHanded bat = Actors.Weapon<Weapon_OneHanded>("Bat", 5, 30, enemy.transform.position);
        PlayerLoopDriver.Tick(2);
        bool picked;
        // Interact with the enemy as the user hands it the bat, and AttachPickup arms it.
        bat.Interact(enemy, out picked);
        Assert.True(picked);
        enemy.AttachPickup();
        PlayerLoopDriver.Tick(70);
        enemy.Facing.FaceLeft();
        enemy.DoAttack(new ComboMove { ToMove = punch });
        PlayerLoopDriver.Tick(1);
        // Block is pressed one tick after the armed swing starts and two ticks before the hitbox
        // opens. This fresh guard gives one parry and no stamina lost.
        Pad.SetButton("Block", true);
        PlayerLoopDriver.Tick(2);
        // The hit frame; the enemy's push-back animation ends it.
        Actors.Hitbox(enemy, true);
        PlayerLoopDriver.Tick(1);
        Actors.Hitbox(enemy, false);
        PlayerLoopDriver.Tick(1);
        Assert.True(kyoko.Fsm.IsCurrentState<PlayerParry>());
        Assert.True(enemy.Fsm.IsCurrentState<EnemyBlockPushedByPlayer>());
        Assert.Equal(1, kyoko.SuccessfulParries);
        Assert.Equal(stamina, kyoko.Stamina);
    }
}
