using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds its scene afresh through the start's builders and reads the console it wrote.
/// </summary>
public abstract class SceneTest
{
    protected readonly StringWriter Log = new StringWriter();

    static SceneTest()
    {
        Scenes.Register();
    }

    protected SceneTest()
    {
        Console.SetOut(Log);
    }

    protected static FightScene StartFight()
    {
        Engine.Start("GameScene");
        return Scenes.Fight;
    }

    protected static T Boss<T>() => Scenes.Fight.Boss.GetComponent<T>();
    protected static T Hero<T>() => Scenes.Fight.Hero.GetComponent<T>();
    protected static float BossX => Scenes.Fight.Boss.transform.position.x;
    protected static float HeroX => Scenes.Fight.Hero.transform.position.x;

    protected static Transform Child(GameObject parent, string name) =>
        parent.GetComponent<Transform>().GetComponentsInChildren<Transform>(true).Single(t => t.name == name);

    protected static void Seconds(float seconds) => Engine.Step((int)Math.Round(seconds * 60f));

    /// <summary>
    /// Holds the keys for the frames given; they go down on the first and are released after.
    /// </summary>
    protected static void Hold(int frames, params KeyCode[] keys)
    {
        Input.Hold(keys);
        Engine.Step(frames);
        Input.Hold();
    }

    protected static void Press(KeyCode key) => Hold(1, key);

    /// <summary>
    /// Lets the hero walk to the boss and stop in its attack range.
    /// </summary>
    protected static void HeroWalksIn() => Seconds(0.75f);
}
