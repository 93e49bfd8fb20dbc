using System;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;
using Xunit;
using Object = UnityEngine.Object;
using Player = VALLARIA.Player;

// The HUD's boss parts: the boss bar that follows the boss's stamina, and the announcer's VS intro and KO.
// Each job fights a plain BossBaseEntity (the simplest IBoss) against Kyoko in the room Actors sets up.
public class WorldTests2
{
    /// <summary>
    /// Holds every exception Unity logs while a job runs. The job's last assert fails on any of
    /// them, including ones thrown inside Unity callbacks that never reach the test itself.
    /// </summary>
    readonly List<string> _errors = new List<string>();

    /// <summary>
    /// Only LogType.Exception entries are kept, so warnings and plain errors in the log don't fail
    /// a job.
    /// </summary>
    void Log(string condition, string stack, LogType type)
    {
        if (type == LogType.Exception)
            _errors.Add(condition + " " + stack);
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // Passing false keeps the child's local transform as it is, so every part sits at its
        // parent's origin.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // The room, Kyoko, and a boss of 1000 stamina with its phase marks (percent), as its prefab holds it.
    static BossBaseEntity Fight(float[] marks, out Player kyoko)
    {
        Actors.Room();
        kyoko = Actors.Player("Kyoko", new Vector3(0f, 0f, -2f));
        // Damage text is switched off for both teams so the hits spawn no floating numbers.
        GameplayTweaks.instance.DamageText = GameplayTweaks.instance.DamageText_B = false;
        BossBaseEntity boss = BossTests2.Fighter<BossBaseEntity>("Boss", TeamType.Enemy);
        boss.StartingStamina = 1000;
        boss._PlayBlinkingDefeat = false;
        boss.sfx_PhaseChange = new[] { "event:/VO/Boss/Phase1" };
        // The marks are set on the template before it is instantiated, and the fight uses the
        // returned instance.
        Game.Set(boss, "m_PercentageOfHealth", marks);
        return Object.Instantiate(boss.gameObject, new Vector3(3f, 0f, -2f), Quaternion.identity).GetComponent<BossBaseEntity>();
    }

    static DamageInfo Hit(Player kyoko, int damage)
    {
        // The damage comes from Kyoko's current move, so the move is swapped in before its
        // DamageInfo is read from her.
        kyoko.CurrentMove = Actors.Move("KyokoHeavy", damage);
        return kyoko.CurrentMove.DamageInfo.Get(kyoko);
    }

    // The bar's fill: how far its top-right corner sits between the empty pose (x 0) and the full pose (x 100).
    static float Fill(DeformableImage mask)
    {
        // The full pose is built with TopRight.x at 100, so dividing by 100 gives 1 for a full bar
        // and 0 for an empty one.
        return ((DeformableImage.Pose)Game.Get(mask, "_currentPose")).TopRight.x / 100f;
    }

    [Fact]
    public void TheBossBarFollowsTheBossStaminaAsItTakesDamage()
    {
        // The handler is hooked before anything is built, so exceptions thrown during setup count
        // too. It is unhooked in finally.
        Application.logMessageReceived += Log;
        try
        {
            BossBaseEntity boss = Fight(new[] { 66f, 33f }, out Player kyoko);
            GameObject announcer = new GameObject("UI_BossFightAnnouncer");
            Game.Set(announcer.AddComponent<UI_BossFightAnnouncer>(), "_vfx_KO", Child(announcer, "KO"));
            PlayerLoopDriver.Tick(2);
            // The boss bar as the GameplayUI prefab holds it: name, regular and final bars with their fill masks.
            GameObject bar = new GameObject("UI_HUD_Boss");
            // AddComponent on an inactive object defers Awake and OnEnable. The bar stays off
            // until every reference is set, so it only wakes up fully wired.
            bar.SetActive(false);
            bar.AddComponent<CanvasGroup>();
            bar.AddComponent<Animator>();
            UI_HUD_Boss hud = bar.AddComponent<UI_HUD_Boss>();
            Game.Set(hud, "_nameText", Child(bar, "Name").AddComponent<TMPro.TextMeshProUGUI>());
            DeformableImage[] masks = new DeformableImage[2];
            // These suffixes make both the object names ("Bar", "Bar_Final") and the field names
            // ("_fillMask", "_fillMask_Final"). The Find calls below rely on the object names.
            string[] parts = { "", "_Final" };
            for (int i = 0; i < 2; i++)
            {
                GameObject part = Child(bar, "Bar" + parts[i]);
                masks[i] = part.AddComponent<DeformableImage>();
                Game.Set(masks[i], "_fullPose", new DeformableImage.Pose { TopRight = new Vector2(100f, 0f) });
                Game.Set(hud, "_fillMask" + parts[i], masks[i]);
                Game.Set(hud, i == 0 ? "_GameObject_BarRegular" : "_GameObject_BarFinal", part);
            }
            // Switching the bar on runs its wake-up with all references in place.
            bar.SetActive(true);
            PlayerLoopDriver.Tick(2);

            Assert.True(bar.activeSelf);
            Assert.Equal("Boss", ((TMPro.TextMeshProUGUI)Game.Get(hud, "_nameText")).text);
            Assert.Equal(1f, Fill(masks[0]), 3);
            Assert.True(hud.transform.Find("Bar").gameObject.activeSelf);
            Assert.False(hud.transform.Find("Bar_Final").gameObject.activeSelf);

            // 100 off 1000: within the first phase (from the 66% mark, 659 as the float rounds, up to 1000) the bar
            // runs from its 68.5% step to full.
            boss.DamageEvent(Hit(kyoko, 100));
            PlayerLoopDriver.Tick(2);
            Assert.Equal(900, boss.Stamina);
            // The phase runs from 659 to 1000, so it spans 341. After the hit, 900 - 659 = 241
            // remains, giving 0.685 + 0.315 * 241 / 341, or about 0.908.
            float expected = 0.685f + 0.315f * 241f / 341f;
            Assert.Equal(expected, boss.BossStaminaPercentage, 3);
            Assert.Equal(expected, Fill(masks[0]), 3);
            // The final bar's mask takes the same fill as the regular one.
            Assert.Equal(expected, Fill(masks[1]), 3);

            // A hit past the 66% mark stops at the mark: the bar shows the phase's step.
            boss.DamageEvent(Hit(kyoko, 400));
            PlayerLoopDriver.Tick(2);
            Assert.Equal(659, boss.Stamina);
            Assert.Equal(1, boss.m_HealthPhase);
            Assert.Equal(0.685f, Fill(masks[0]), 3);
            Assert.True(_errors.Count == 0, string.Join("\n", _errors));
        }
        finally
        {
            Application.logMessageReceived -= Log;
            Actors.Leave();
            // Time is reset even when an assert fails, so the next job doesn't start slowed or
            // stopped.
            Time.timeScale = 1f;
        }
    }

    [Fact]
    public void TheAnnouncerPlaysTheVsIntroThenTheKoOnTheBossDefeat()
    {
        Application.logMessageReceived += Log;
        // Building another HUD manager may replace the static Instance. The previous one is put
        // back in finally.
        UI_HUDManager oldHud = UI_HUDManager.Instance;
        GameObject hudObject = null;
        try
        {
            // With no marks there is no phase stop, so the 2000 hit can bring the boss straight to
            // defeat.
            BossBaseEntity boss = Fight(new float[0], out Player kyoko);
            PlayerLoopDriver.Tick(2);
            // The player HUD the announcer fades out and in.
            hudObject = new GameObject("GameplayHUD");
            CanvasGroup hudGroup = Hud(hudObject);

            // The announcer as the boss room holds it: the VS effects (one player's, two players') whose particle
            // systems show each fighter's portrait and name, the materials a fighter, and the KO effect with its sound.
            GameObject go = new GameObject("UI_BossFightAnnouncer");
            // The announcer stays inactive until every field below is set.
            go.SetActive(false);
            UI_BossFightAnnouncer announcer = go.AddComponent<UI_BossFightAnnouncer>();
            ParticleSystemRenderer[] single = new ParticleSystemRenderer[4];
            // The order is player base, player name, boss base, boss name. The sharedMaterial
            // asserts index the renderers in this order against Kyoko's then the boss's materials.
            string[] swaps = { "Swap_Left_Player_1_Base", "Swap_Left_Player_1_Name", "Swap_Right_Boss_Base", "Swap_Right_Boss_Name" };
            foreach (string vs in new[] { "_vfx_VS_Single", "_vfx_VS_Multi" })
            {
                GameObject vfx = Child(go, vs);
                vfx.SetActive(false);
                for (int i = 0; i < swaps.Length; i++)
                {
                    GameObject swap = Child(vfx, swaps[i]);
                    swap.AddComponent<ParticleSystem>();
                    ParticleSystemRenderer renderer = swap.AddComponent<ParticleSystemRenderer>();
                    // Only the single-player renderers are kept, since a one-player fight is
                    // expected to use only that effect.
                    if (vs == "_vfx_VS_Single")
                        single[i] = renderer;
                }
                Game.Set(announcer, vs, vfx);
            }
            // Kyoko comes first and the boss second, matching the left and right swap slots.
            UI_BossFightAnnouncer.VS_CharData[] chars = Array.ConvertAll(new[] { "Kyoko", "Boss" }, n => new UI_BossFightAnnouncer.VS_CharData
            {
                _name = n, _material_Port = new Material(Shader.Find("Sprites/Default")), _material_Name = new Material(Shader.Find("Sprites/Default")),
            });
            Game.Set(announcer, "_VS_CharData", chars);
            Game.Set(announcer, "_VS_TimeOnScreen", 1f);
            GameObject ko = Child(go, "KO");
            ko.SetActive(false);
            Game.Set(announcer, "_vfx_KO", ko);
            Game.Set(announcer, "_sfx_KO", "event:/SFX/KO");
            go.SetActive(true);
            PlayerLoopDriver.Tick(2);

            // The level intro calls the fight: the game stops, the single-player VS shows Kyoko and the boss, she
            // can't move or be hit and the HUD fades out; after its time on screen all comes back and the boss shouts.
            announcer.CallAnnouncer(UI_BossFightAnnouncer.enumAnnouncer.fight);
            PlayerLoopDriver.Tick(30);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Get(go, "_vfx_VS_Single").activeSelf);
            Assert.False(Get(go, "_vfx_VS_Multi").activeSelf);
            Assert.Same(chars[0]._material_Port, single[0].sharedMaterial);
            Assert.Same(chars[0]._material_Name, single[1].sharedMaterial);
            Assert.Same(chars[1]._material_Port, single[2].sharedMaterial);
            Assert.Same(chars[1]._material_Name, single[3].sharedMaterial);
            Assert.True(kyoko.GetComponent<PlayerInput>().LockInput);
            Assert.True(kyoko._CanNotGetHit);
            Assert.Equal(0f, hudGroup.alpha);
            // Earlier one-shots are dropped, so the shout asserted below must come from the end of
            // the intro.
            FMODUnity.RuntimeManager.PlayedOneShots.Clear();
            PlayerLoopDriver.Tick(60);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Get(go, "_vfx_VS_Single").activeSelf);
            Assert.False(kyoko.GetComponent<PlayerInput>().LockInput);
            Assert.False(kyoko._CanNotGetHit);
            Assert.Contains("event:/VO/Boss/Phase1", FMODUnity.RuntimeManager.PlayedOneShots);

            // The last hit: time slows, then the KO shows with its sound and the game stops; two seconds later time
            // runs again, and two more the KO is gone.
            boss.DamageEvent(Hit(kyoko, 2000));
            PlayerLoopDriver.Tick(30);
            Assert.Equal(0.1f, Time.timeScale, 3);
            Assert.False(ko.activeSelf);
            PlayerLoopDriver.Tick(60);
            Assert.True(ko.activeSelf);
            Assert.True(announcer.IsPlayingKO());
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("event:/SFX/KO", FMODUnity.RuntimeManager.PlayedOneShots);
            PlayerLoopDriver.Tick(130);
            // The check is only that time runs again, not that it is back at 1.
            Assert.NotEqual(0f, Time.timeScale);
            Assert.True(ko.activeSelf);
            PlayerLoopDriver.Tick(130);
            Assert.False(ko.activeSelf);
            Assert.False(announcer.IsPlayingKO());
            Assert.True(_errors.Count == 0, string.Join("\n", _errors));
        }
        finally
        {
            Application.logMessageReceived -= Log;
            if (hudObject != null)
                Object.DestroyImmediate(hudObject);
            // The HUD object is destroyed before the old Instance is restored.
            UI_HUDManager.Instance = oldHud;
            Actors.Leave();
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// For each named field, this adds a child named after the field and assigns either that
    /// GameObject or a new component of the field's type. A field name not found on the type
    /// throws.
    /// </summary>
    static void Refs(Component c, params string[] fields)
    {
        foreach (string field in fields)
        {
            System.Reflection.FieldInfo f = c.GetType().GetField(field, System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            GameObject go = Child(c.gameObject, field);
            f.SetValue(c, f.FieldType == typeof(GameObject) ? go : (object)go.AddComponent(f.FieldType));
        }
    }

    static T Meter<T>(GameObject parent, string name) where T : UI_Meter
    {
        GameObject go = Child(parent, name);
        // The meter stays inactive until its lerp settings and bars parent are set.
        go.SetActive(false);
        GameObject bars = Child(go, "Bars");
        // Ten Image bars are created under "Bars". Only the stamina meter is given that parent.
        for (int i = 0; i < 10; i++)
            Child(bars, "Bar" + i).AddComponent<UnityEngine.UI.Image>();
        T m = go.AddComponent<T>();
        Game.Set(m, "_lerpTime", 0.1f);
        Game.Set(m, "_lerpCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
        if (m is UI_Meter_Stamina)
            Game.Set(m, "_barsParent", bars.transform);
        go.SetActive(true);
        return m;
    }

    // The player HUD as the GameplayUI prefab holds it (as WorldTests builds it): a panel a player; its canvas group.
    static CanvasGroup Hud(GameObject go)
    {
        go.SetActive(false);
        UI_HUDManager hud = go.AddComponent<UI_HUDManager>();
        UI_HUD_Player[] panels = new UI_HUD_Player[2];
        for (int i = 0; i < 2; i++)
        {
            UI_HUD_Player panel = panels[i] = Child(go, "PlayerHUD" + i).AddComponent<UI_HUD_Player>();
            Refs(panel, "_portrait", "_chatBubble", "_chattyPortrait", "_chattyIntroAnim", "_chattyOutroAnim", "_moneyIcon", "_moneyText",
                "_levelText", "_activatedHUD", "_PressXToJoinHUD", "_pleaseWaitText", "_characterSelectHUD", "_pressXToPickText",
                "_pressXToJoinText", "_buttonPrompt", "_recruitHUD", "_recruitPortrait", "RecruitCooldownAnim");
            Game.Set(panel, "_staminaMeter", Meter<UI_Meter_Stamina>(panel.gameObject, "Stamina"));
            Game.Set(panel, "_specialMeter", Meter<UI_Meter>(panel.gameObject, "Special"));
            Game.Set(panel, "_heartFullSprite", new Sprite());
            Game.Set(panel, "_heartEmptySprite", new Sprite());
            Game.Set(panel, "_recruitHealthIcons", Array.ConvertAll(new int[3], h => Child(panel.gameObject, "Heart" + h).AddComponent<UnityEngine.UI.Image>()));
        }
        Game.Set(hud, "_playerHUDs", panels);
        CanvasGroup group = go.AddComponent<CanvasGroup>();
        Game.Set(hud, "_canvasGroup", group);
        go.SetActive(true);
        return group;
    }

    static GameObject Get(GameObject announcer, string field)
    {
        return (GameObject)Game.Get(announcer.GetComponent<UI_BossFightAnnouncer>(), field);
    }
}
