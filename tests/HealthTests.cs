/*
 * Checks the clamping, death event, revive, healing and max-health growth of the health component
 * on the boss, then the health bars and hit flash on the hero and the camera shake of a hit.
 */
using UnityEngine;
using Xunit;

public class HealthTests : SceneTest
{
    [Fact]
    public void DamageClampsAtZeroDeathFiresOnceAndOnlyReviveBringsItBack()
    {
        StartFight();
        var health = Boss<Health>();
        int deaths = 0;
        health.OnDied += () => deaths++;

        // 250 against 200 stops at 0 and fires OnDied once, and further damage or healing on a
        // dead body changes nothing.
        health.TakeDamage(250);
        Assert.Equal(0, health.CurrentHealth);
        health.TakeDamage(10);
        health.Heal(50);
        Assert.Equal(0, health.CurrentHealth);
        Assert.Equal(1, deaths);

        // Revive with 0 still gives 1 health, and Heal(500) stops at the maximum of 200.
        health.Revive(0);
        Assert.Equal(1, health.CurrentHealth);
        health.Heal(500);
        Assert.Equal(200, health.CurrentHealth);

        // 200 - 140 = 60; raising the maximum to 220 without refilling keeps 60, so the ratio is
        // 60/220.
        health.TakeDamage(140);
        health.IncreaseMaxHealth(20, false);
        Assert.Equal(60, health.CurrentHealth);
        Assert.Equal(60f / 220f, health.GetNormalized());
        // A negative increase is ignored, and an increase of 30 with refill gives 250 of 250.
        health.IncreaseMaxHealth(-5, true);
        Assert.Equal(220, health.MaxHealth);
        health.IncreaseMaxHealth(30, true);
        Assert.Equal(250, health.CurrentHealth);
    }

    [Fact]
    public void BarsFollowHealthAndTheHitFlashTintsThenRestores()
    {
        FightScene fight = StartFight();
        var sprite = Child(fight.Hero, "Visuals").GetComponent<SpriteRenderer>();
        Color original = sprite.color;

        // The hero's sprite flashes white on the hit and has its own colour back 0.1 s later.
        Hero<Health>().TakeDamage(30);
        Boss<Health>().TakeDamage(50);
        Assert.Equal(Color.white, sprite.color);
        Seconds(0.1f);
        Assert.Equal(original, sprite.color);

        // After 0.3 s more the bars show 70/100 = 0.7 for the hero and 150/200 = 0.75 for the
        // boss.
        Seconds(0.3f);
        Assert.Equal(0.7f, fight.HeroBar.fillAmount, 3);
        Assert.Equal(0.7f, fight.HeroOverheadBar.fillAmount, 3);
        Assert.Equal(0.75f, fight.BossBar.fillAmount, 3);

        // The overhead bar follows the hero on the screen.
        Vector3 screen = fight.Camera.WorldToScreenPoint(fight.Hero.transform.position + new Vector3(0f, 1.4f, 0f));
        Assert.Equal(screen.x, fight.HeroOverheadBar.transform.position.x, 2);
    }

    [Fact]
    public void HitShakesTheCameraAndLeavesItWhereItWas()
    {
        FightScene fight = StartFight();
        Vector3 rest = fight.Camera.transform.position;

        GameFeelManager.Instance.PlayHitFeedback();
        // Two frames after the hit the camera is off its rest position.
        Engine.Step(2);
        Assert.NotEqual(rest, fight.Camera.transform.position);

        // A second hit mid-shake starts again from the rest position.
        GameFeelManager.Instance.PlayHitFeedback();
        // 0.3 s after the second hit the shake is over and the camera is exactly where it started.
        Seconds(0.3f);
        Assert.Equal(rest, fight.Camera.transform.position);
    }
}
