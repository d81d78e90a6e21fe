// The host's part of the editor: builds the two scenes as a designer would, setting serialized
// fields by reflection, as Unity's serializer does, before the objects become active.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// References to the intro objects that Program.Status reads; they are the same instances handed to
/// the cutscene scripts, so the status shows what those scripts write.
/// </summary>
public sealed class IntroScene
{
    public Camera Camera;
    public CanvasGroup Fade;
    public Transform Boss;
    public GameObject DialogueBox;
    public Text Speaker;
    public Text Line;
    public Image LeftPortrait;
    public Image RightPortrait;
}

public sealed class FightScene
{
    public Camera Camera;
    public GameObject Boss;
    public GameObject Hero;
    public Image BossBar;
    public Image HeroBar;
    public Image HeroOverheadBar;
    public Image CooldownBar;
}

public static class Scenes
{
    /// <summary>
    /// Layer numbers double as bit positions for the LayerMasks built below: 1 &lt;&lt; HeroLayer
    /// is 128, a mask that matches only layer 7.
    /// </summary>
    public const int GroundLayer = 3;
    public const int BossLayer = 6;
    public const int HeroLayer = 7;

    private static readonly List<GameObject> roots = new List<GameObject>();

    public static IntroScene Intro { get; private set; }
    public static FightScene Fight { get; private set; }

    public static void Register()
    {
        // Each builder sets one scene and nulls the other, so Status sees only the scene last
        // loaded.
        SceneManager.AddScene("IntroScene", () => (Intro, Fight) = (BuildIntro(), null));
        SceneManager.AddScene("GameScene", () => (Intro, Fight) = (null, BuildGame()));
    }

    public static void Set(object target, string field, object value)
    {
        // The field is looked up by name on the runtime type, public or not; a misspelt or absent
        // name throws MissingFieldException naming the type and field instead of being skipped.
        FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        (info ?? throw new MissingFieldException(target.GetType().Name, field)).SetValue(target, value);
    }

    private static IntroScene BuildIntro()
    {
        var scene = new IntroScene();
        scene.Camera = Add<Camera>(Root("Main Camera", 0f, 0f, -10f));

        GameObject audio = Root("Audio");
        Add<GameAudioManager>(audio, ("musicSource", audio.AddComponent<AudioSource>()), ("introLocationMusic", new AudioClip { name = "IntroLocationMusic" }));

        // Each marker is a root at (x, y) with the orthographic size the camera takes there; the
        // ids must match the timeline's exactly.
        Marker("BossIntro", -6f, 1f, 3f);
        Marker("RedIntro", 6f, 1.5f, 4f);
        Marker("Dialogue", 0f, 1f, 5f);

        GameObject path = Root("Camera Path");
        // The path object sits at the origin, so these local points are world positions too: P0 at
        // (-6, 1) and P2 at (6, 1.5) coincide with the BossIntro and RedIntro markers the path
        // joins.
        Transform[] points = { Child(path, "P0", -6f, 1f).transform, Child(path, "P1", 0f, 3f).transform, Child(path, "P2", 6f, 1.5f).transform };
        Add<CutsceneCameraPath>(path, ("fromMarkerId", "BossIntro"), ("toMarkerId", "RedIntro"), ("points", points));

        // The boss starts at x = -12 and its dialogue spot is at x = -2; both are passed to the
        // director below.
        scene.Boss = Root("Boss", -12f, 0f).transform;
        Transform dialoguePosition = Root("Boss Dialogue Position", -2f, 0f).transform;
        scene.Fade = Add<CanvasGroup>(Root("Fade Overlay"));

        GameObject ui = Root("Dialogue UI");
        scene.DialogueBox = Child(ui, "Box", 0f, 0f);
        scene.Speaker = Add<Text>(Child(scene.DialogueBox, "Speaker", 0f, 0f));
        scene.Line = Add<Text>(Child(scene.DialogueBox, "Line", 0f, 0f));
        scene.LeftPortrait = Add<Image>(Child(scene.DialogueBox, "Left Portrait", 0f, 0f));
        scene.RightPortrait = Add<Image>(Child(scene.DialogueBox, "Right Portrait", 0f, 0f));
        // The dialogue UI gets the very Text and Image objects stored on the scene, so Status
        // reads what PlayLine writes.
        CutsceneDialogueUI dialogueUI = Add<CutsceneDialogueUI>(ui, ("dialogueBox", scene.DialogueBox), ("speakerNameText", scene.Speaker),
            ("dialogueText", scene.Line), ("leftPortrait", scene.LeftPortrait), ("rightPortrait", scene.RightPortrait));

        // Markers and paths are left for the director to find, as a scene dropped in unwired would.
        Add<CutsceneDirector>(Root("Cutscene Director"), ("timeline", LoadTimeline()), ("bossCharacter", scene.Boss),
            ("bossDialoguePosition", dialoguePosition), ("dialogueUI", dialogueUI), ("fadeOverlay", scene.Fade));

        Activate();
        return scene;
    }

    /// <summary>
    /// The timeline is read from IntroTimeline.json beside the program, and a missing file throws.
    /// IncludeFields lets public fields deserialize, and the enum converter accepts enum values
    /// written as names.
    /// </summary>
    public static CutsceneTimeline LoadTimeline()
    {
        var options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "IntroTimeline.json"));
        return JsonSerializer.Deserialize<CutsceneTimeline>(json, options);
    }

    private static FightScene BuildGame()
    {
        var scene = new FightScene();
        scene.Camera = Add<Camera>(Root("Main Camera", 0f, 1.5f, -10f));

        GameObject audio = Root("Audio");
        Add<GameAudioManager>(audio, ("effectsSource", audio.AddComponent<AudioSource>()),
            ("bossAttackSound", new AudioClip { name = "BossAttack" }), ("heroAttackSound", new AudioClip { name = "HeroAttack" }));
        Add<GameFeelManager>(Root("Game Feel"));
        // The ground is centred at y = -0.5 with height 1, so its top is at y = 0, the height both
        // fighters start on.
        Add<BoxCollider2D>(Root("Ground", 0f, -0.5f, 0f, GroundLayer), ("size", new Vector2(40f, 1f)));

        // Boss at x = -3 and hero at x = 3 start six units apart, each on its own layer.
        scene.Boss = Root("Boss", -3f, 0f, 0f, BossLayer);
        scene.Hero = Root("Hero", 3f, 0f, 0f, HeroLayer);
        GameObject boss = scene.Boss, hero = scene.Hero;

        Add<Rigidbody2D>(boss);
        // Height 2 with offset 1 makes the collider span from the feet at y = 0 up to y = 2.
        BoxCollider2D bossCollider = Add<BoxCollider2D>(boss, ("size", new Vector2(1.2f, 2f)), ("offset", new Vector2(0f, 1f)));
        Health bossHealth = Add<Health>(boss, ("maxHealth", 200));
        GameObject bossVisual = Child(boss, "Visual", 0f, 0f);
        Add<SpriteRenderer>(bossVisual, ("color", new Color(0.8f, 0.3f, 0.3f)));
        Animator bossAnimator = Add<Animator>(bossVisual);
        // The Attack clip lasts 0.8 s and calls DealDamageFromAnimationEvent at 0.45 s. Animator
        // events only reach scripts on the animator's own object, which is why the relay sits on
        // the Visual child beside it.
        bossAnimator.AddClip("Attack", 0.8f, (0.45f, "DealDamageFromAnimationEvent"));
        Add<BossAnimationEventRelay>(bossVisual);
        Add<BossAnimationController>(boss, ("animator", bossAnimator));
        // The attack point is 1.1 units ahead and 1 up, and the mask 1 << HeroLayer lets the boss
        // hit only the hero's layer.
        BossAttack bossAttack = Add<BossAttack>(boss, ("attackPoint", Child(boss, "Attack Point", 1.1f, 1f).transform),
            ("targetLayer", (LayerMask)(1 << HeroLayer)), ("freezeAbilityUnlocked", true));
        Add<BossMovement>(boss, ("groundCheckPoint", Child(boss, "Ground Check", 0f, 0f).transform),
            ("groundLayer", (LayerMask)(1 << GroundLayer)), ("bossAttack", bossAttack));
        Add<HitFlash>(boss);

        // The hero starts facing left, toward the boss, as HeroMovement assumes.
        hero.transform.localScale = new Vector3(-1f, 1f, 1f);
        Add<Rigidbody2D>(hero);
        BoxCollider2D heroCollider = Add<BoxCollider2D>(hero, ("size", new Vector2(0.8f, 1.8f)), ("offset", new Vector2(0f, 0.9f)));
        Health heroHealth = Add<Health>(hero);
        Add<HeroMovement>(hero, ("groundCheckPoint", Child(hero, "Ground Check", 0f, 0f).transform), ("groundLayer", (LayerMask)(1 << GroundLayer)));
        GameObject visuals = Child(hero, "Visuals", 0f, 0f);
        Add<SpriteRenderer>(visuals, ("color", new Color(0.3f, 0.5f, 0.9f)));
        Animator heroAnimator = Add<Animator>(visuals);

        // Each attack clip calls HeroAttackHit at half its length and HeroAttackFinished at its
        // end. Attack1 at 0.5 s hits at 0.25 s and finishes at 0.5 s, in the same update that ends
        // the clip.
        foreach ((string trigger, float length) in new[] { ("Attack1", 0.5f), ("Attack2", 0.55f), ("AttackCombo", 0.7f) })
        {
            heroAnimator.AddClip(trigger, length, (length * 0.5f, "HeroAttackHit"), (length, "HeroAttackFinished"));
        }

        heroAnimator.AddClip("Roll", 0.3f, (0.3f, "HeroRollFinished"));
        heroAnimator.AddClip("Death", 1f);
        // HeroAnimationEvents sits on Visuals, next to the animator, so the events above find a
        // receiver.
        Add<HeroAnimationEvents>(visuals);
        Add<HeroAnimatorDriver>(hero);
        Add<HeroAttack>(hero, ("attackPoint", Child(hero, "Attack Point", 0.8f, 0.9f).transform), ("targetLayer", (LayerMask)(1 << BossLayer)));
        Add<HeroDash>(hero, ("heroCollider", heroCollider), ("bossCollider", bossCollider));
        Add<HeroStamina>(hero);
        HeroAI ai = Add<HeroAI>(hero, ("boss", boss.transform), ("bossAttack", bossAttack), ("bossHealth", bossHealth));
        Add<HeroPotionController>(hero);
        Add<HitFlash>(hero);
        // BossAttack was added before HeroAI existed, so its freeze target is set here, still
        // before the roots are activated.
        Set(bossAttack, "freezeTarget", ai);

        GameObject canvas = Root("Canvas");
        scene.BossBar = HealthBar(canvas, "Boss Health Bar", bossHealth);
        scene.HeroBar = HealthBar(canvas, "Hero Health Bar", heroHealth);
        GameObject overhead = Child(canvas, "Hero Overhead Bar", 0f, 0f);
        scene.HeroOverheadBar = Add<Image>(overhead);
        Add<OverheadHealthBarUI>(overhead, ("target", hero.transform), ("health", heroHealth), ("fillImage", scene.HeroOverheadBar));
        GameObject cooldown = Child(canvas, "Boss Cooldown Bar", 0f, 0f);
        // The cooldown bar has a background Image on itself and the fill Image on a child; only
        // the fill goes to the scene.
        scene.CooldownBar = Add<Image>(Child(cooldown, "Fill", 0f, 0f));
        Add<BossAttackCooldownBarUI>(cooldown, ("target", boss.transform), ("bossAttack", bossAttack),
            ("backgroundImage", Add<Image>(cooldown)), ("fillImage", scene.CooldownBar));

        Activate();
        return scene;
    }

    private static void Marker(string id, float x, float y, float size)
    {
        Add<CutsceneCameraMarker>(Root("Marker " + id, x, y), ("markerId", id), ("orthographicSize", size));
    }

    private static Image HealthBar(GameObject canvas, string name, Health health)
    {
        GameObject bar = Child(canvas, name, 0f, 0f);
        Image fill = Add<Image>(bar);
        Add<HealthBarUI>(bar, ("health", health), ("fillImage", fill));
        return fill;
    }

    // Roots stay inactive while the scene is built, so every Awake sees its fields set.
    private static GameObject Root(string name, float x = 0f, float y = 0f, float z = 0f, int layer = 0)
    {
        // The layer is set at creation so that Child can copy it to every descendant.
        var gameObject = new GameObject(name) { layer = layer };
        gameObject.SetActive(false);
        gameObject.transform.position = new Vector3(x, y, z);
        roots.Add(gameObject);
        return gameObject;
    }

    private static GameObject Child(GameObject parent, string name, float x, float y)
    {
        // Children inherit the parent's layer, so attack and ground-check points share their
        // body's layer. They are not tracked in roots; only roots are switched on by Activate.
        var gameObject = new GameObject(name) { layer = parent.layer };
        // worldPositionStays is false, so the position set next is taken relative to the parent.
        gameObject.transform.SetParent(parent.transform, false);
        gameObject.transform.localPosition = new Vector3(x, y, 0f);
        return gameObject;
    }

    /// <summary>
    /// Fields are set in the order given, right after AddComponent; on an inactive root this
    /// happens before the component wakes.
    /// </summary>
    private static T Add<T>(GameObject gameObject, params (string field, object value)[] fields) where T : Component
    {
        T component = gameObject.AddComponent<T>();

        foreach ((string field, object value) in fields)
        {
            Set(component, field, value);
        }

        return component;
    }

    private static void Activate()
    {
        // Roots are switched on in creation order, then the list is cleared so the next build
        // starts empty.
        roots.ForEach(root => root.SetActive(true));
        roots.Clear();
    }
}
