// The start: builds the scenes, then reads lines of "frames KEY KEY ..." from standard input, holds
// those keys (each goes down on the line's first frame) for that many frames, and prints one line
// of what the screen would show after each. Lines starting with # are notes.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        // The first argument names the starting scene; the registered names are IntroScene and
        // GameScene, so passing GameScene starts straight in the fight.
        Engine.Start(args.Length > 0 ? args[0] : "IntroScene");
        string line;

        // Reading stops at end of input, when ReadLine returns null; each line is handled on its
        // own, and a bad one is reported and skipped.
        while ((line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries lets words be split by any run of spaces, and a blank line yields
            // no words.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (words.Length == 0 || words[0].StartsWith('#'))
            {
                continue;
            }

            if (!int.TryParse(words[0], out int frames))
            {
                Console.WriteLine($"Skipped '{line}': a line is a number of frames, then the keys held.");
                continue;
            }

            // Key names match case-insensitively, so "space" and "Space" both work. A numeric word
            // also parses as a KeyCode, so IsDefined rejects numbers that name no key. Only the
            // first bad word is reported.
            string unknown = words.Skip(1).FirstOrDefault(word => !Enum.TryParse(word, true, out KeyCode key) || !Enum.IsDefined(key));

            if (unknown != null)
            {
                Console.WriteLine($"Skipped '{line}': {unknown} is not a key.");
                continue;
            }

            // Keys are parsed again only after the whole line has checked out, so a line with any
            // bad key changes no input and steps no frames.
            Input.Hold(words.Skip(1).Select(word => Enum.Parse<KeyCode>(word, true)).ToArray());
            Engine.Step(frames);
            Console.WriteLine(Status());
        }
    }

    private static string Status()
    {
        string time = $"t={Time.time:F2}";

        // The fight scene is checked first; with neither scene loaded, only the time is printed.
        if (Scenes.Fight is FightScene fight)
        {
            return $"{time} | {Boss(fight)} | {Hero(fight)}";
        }

        IntroScene intro = Scenes.Intro;

        if (intro == null)
        {
            return time;
        }

        string dialogue = intro.DialogueBox.activeSelf
            ? $"{intro.Speaker.text}: \"{intro.Line.text}\" (left {intro.LeftPortrait.sprite?.name}, right {intro.RightPortrait.sprite?.name})"
            : "no dialogue";
        // The Vector2 cast drops the camera's z of -10, leaving only x and y.
        return $"{time} | camera {(Vector2)intro.Camera.transform.position} size {intro.Camera.orthographicSize:F2} | fade {intro.Fade.alpha:F2} | {dialogue}";
    }

    private static string Boss(FightScene fight)
    {
        var attack = fight.Boss.GetComponent<BossAttack>();
        // Wind-up is tested before cooldown, so a boss in both states reports only the wind-up.
        string state = attack.IsInWindup ? " winding up" : attack.IsCoolingDown ? $" cooling down ({fight.CooldownBar.fillAmount:F2})" : "";
        return $"boss {Body(fight.Boss, fight.Boss.GetComponent<BossMovement>().FacingDirection, fight.BossBar)}{state}";
    }

    private static string Hero(FightScene fight)
    {
        GameObject hero = fight.Hero;
        string state = (hero.GetComponent<HeroAnimatorDriver>().IsFrozen ? " frozen" : "")
            + (hero.GetComponent<HeroDash>().IsDashing ? " dashing" : "")
            + (hero.GetComponent<Health>().IsDead ? " dead" : "");
        string overhead = fight.HeroOverheadBar.gameObject.activeSelf ? $"{fight.HeroOverheadBar.fillAmount:F2}" : "hidden";
        return $"hero {Body(hero, hero.GetComponent<HeroMovement>().FacingDirection, fight.HeroBar)} overhead {overhead}"
            + $" stamina {hero.GetComponent<HeroStamina>().CurrentStamina:F0}{state}";
    }

    private static string Body(GameObject body, int facing, Image bar)
    {
        var health = body.GetComponent<Health>();
        // Any facing that is not positive, zero included, prints as left.
        return $"{(Vector2)body.transform.position} facing {(facing > 0 ? "right" : "left")} hp {health.CurrentHealth}/{health.MaxHealth} bar {bar.fillAmount:F2}";
    }
}
