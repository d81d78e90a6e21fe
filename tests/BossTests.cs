/*
 * Drives the boss with held and pressed keys in a freshly started fight and checks its walking,
 * its facing, its timed attack with windup, hit and cooldown, the freeze ability, the limits on
 * upgrade calls and the idle state after death. Time advances at 60 frames per second through
 * Seconds, Hold and Press, and each check reads component state, the cooldown bar or the logged
 * console text.
 */
using UnityEngine;
using Xunit;

public class BossTests : SceneTest
{
    [Fact]
    public void BossWalksAndTurnsWithInputButStandsStillWhileAttackingOrDead()
    {
        FightScene fight = StartFight();
        // The hero is switched off so that only the boss's own movement changes BossX and nothing
        // else strikes.
        fight.Hero.SetActive(false);
        Transform attackPoint = Child(fight.Boss, "Attack Point");

        // Thirty frames is half a second of holding A; the boss ends near x = -4 facing left, with
        // its attack point on its left side.
        Hold(30, KeyCode.A);
        Assert.InRange(BossX, -4.1f, -3.9f);
        Assert.Equal(-1, Boss<BossMovement>().FacingDirection);
        Assert.True(attackPoint.position.x < BossX);

        Hold(30, KeyCode.D);
        Assert.True(BossX > -3.5f);
        Assert.Equal(1, Boss<BossMovement>().FacingDirection);
        Assert.True(attackPoint.position.x > BossX);

        // Press plus one more step puts the boss into its attack, and from then on a held A
        // neither moves nor turns it.
        Press(KeyCode.J);
        Engine.Step();
        float x = BossX;
        Hold(20, KeyCode.A);
        Assert.Equal(x, BossX);
        Assert.Equal(1, Boss<BossMovement>().FacingDirection);

        // After a second the swing is over, but once the boss is dead it again ignores A.
        Seconds(1f);
        Boss<Health>().TakeDamage(1000);
        Hold(20, KeyCode.A);
        Assert.Equal(x, BossX);
    }

    [Fact]
    public void AttackWindsUpThenHitsOnTheClipEventOnceAndCoolsDown()
    {
        StartFight();
        var attack = Boss<BossAttack>();
        // Too slow to roll, so the hero stays in the box.
        Hero<HeroAI>().SetReactionDelayMultiplier(10f);
        HeroWalksIn();

        // The windup and its sound start on the press, and 0.35 s later (21 frames) the hero is
        // still untouched.
        Press(KeyCode.J);
        Assert.True(attack.IsInWindup);
        Assert.Contains("[audio] BossAttack", Log.ToString());
        Seconds(0.35f);
        Assert.Equal(100, Hero<Health>().CurrentHealth);

        // The hit lands between 0.35 s and 0.5 s after J: 100 - 80 = 20, the base damage that
        // AddDamage(5) raises to 25 in the upgrade test.
        Seconds(0.15f);
        Assert.False(attack.IsInWindup);
        Assert.True(attack.IsAttacking);
        Assert.Equal(80, Hero<Health>().CurrentHealth);

        // A second event in the same swing finds the hero already struck.
        Scenes.Fight.Hero.transform.position = new Vector3(BossX + 1.5f, 0f, 0f);
        attack.DealDamageFromAnimationEvent();
        Assert.Equal(80, Hero<Health>().CurrentHealth);

        // Another 0.4 s ends the swing and starts the cooldown, during which J is ignored; 0.3 s
        // in, the bar is between 0.3 and 0.6 filled.
        Seconds(0.4f);
        Assert.False(attack.IsAttacking);
        Assert.True(attack.IsCoolingDown);
        Press(KeyCode.J);
        Assert.False(attack.IsAttacking);
        Seconds(0.3f);
        Assert.True(Scenes.Fight.CooldownBar.enabled);
        Assert.InRange(Scenes.Fight.CooldownBar.fillAmount, 0.3f, 0.6f);

        // After 0.6 s more the cooldown is over, the bar hides and its fill drops to 0.
        Seconds(0.6f);
        Assert.False(attack.IsCoolingDown);
        Assert.False(Scenes.Fight.CooldownBar.enabled);
        Assert.Equal(0f, Scenes.Fight.CooldownBar.fillAmount);

        // The hero's reaction comes three seconds after J, when the swing is over, and does nothing.
        Seconds(1.5f);
        // 0.5 + 0.4 + 0.3 + 0.6 + 1.5 = 3.3 s after J, which is past the three-second reaction,
        // and the hero is still on the boss's right.
        Assert.True(HeroX > BossX);
    }

    [Fact]
    public void SwingOutOfRangeMisses()
    {
        StartFight();
        Scenes.Fight.Hero.SetActive(false);
        // The hero is moved to x = 0 while inactive and then locked, so it stays out of the box
        // for the whole swing.
        Scenes.Fight.Hero.transform.position = new Vector3(0f, 0f, 0f);
        Scenes.Fight.Hero.SetActive(true);
        Hero<HeroMovement>().SetMovementLocked(true);

        Press(KeyCode.J);
        // Half a second covers the windup and the moment the hit lands in the attack test, yet the
        // hero keeps full health and the miss line is logged.
        Seconds(0.5f);

        Assert.Equal(100, Hero<Health>().CurrentHealth);
        Assert.Contains("Босс промахнулся.", Log.ToString());
    }

    [Fact]
    public void FreezeHoldsTheHeroForItsDurationOnlyWhenUnlockedAndNotInCooldown()
    {
        StartFight();
        var driver = Hero<HeroAnimatorDriver>();
        // K is pressed 0.2 s into the fight; the freeze then holds the hero in place for 2.3 s but
        // is over by 2.6 s.
        Seconds(0.2f);

        Press(KeyCode.K);
        Assert.True(driver.IsFrozen);
        float x = HeroX;
        Seconds(2.3f);
        Assert.True(driver.IsFrozen);
        Assert.Equal(x, HeroX);

        Seconds(0.3f);
        Assert.False(driver.IsFrozen);
        // Once free, the hero walks left toward the boss again within 0.2 s.
        Seconds(0.2f);
        Assert.True(HeroX < x);

        // The seven-second cooldown is still running.
        Press(KeyCode.K);
        Assert.False(driver.IsFrozen);

        // After ResetFreezeState, a K with the ability locked still freezes nothing.
        Boss<BossAttack>().ResetFreezeState();
        Boss<BossAttack>().SetFreezeAbilityUnlocked(false);
        Press(KeyCode.K);
        Assert.False(driver.IsFrozen);
    }

    [Fact]
    public void FreezeIsRefusedDuringAnAttackAndAttackWhileDead()
    {
        StartFight();
        // K pressed right after J, while the swing is under way, leaves the hero unfrozen.
        Press(KeyCode.J);
        Press(KeyCode.K);
        Assert.False(Hero<HeroAnimatorDriver>().IsFrozen);

        // With the swing cleared and the boss dead, neither J nor K has any effect.
        Boss<BossAttack>().ResetAttackState();
        Boss<Health>().TakeDamage(1000);
        Press(KeyCode.J);
        Press(KeyCode.K);
        Assert.False(Boss<BossAttack>().IsAttacking);
        Assert.False(Hero<HeroAnimatorDriver>().IsFrozen);
    }

    [Fact]
    public void UpgradeCallsKeepTheirMinimumsAndResetClearsTheSwing()
    {
        StartFight();
        var attack = Boss<BossAttack>();

        // The base damage is 20: adding 5 gives 25, and adding -100 or setting a negative value
        // stops at 0.
        attack.AddDamage(5);
        Assert.Equal(25, attack.Damage);
        attack.AddDamage(-100);
        Assert.Equal(0, attack.Damage);
        attack.SetDamage(-3);
        Assert.Equal(0, attack.Damage);
        // Each side of the box and the duration stop at 0.01 rather than at zero or below.
        attack.SetAttackBoxSize(new Vector2(0f, -1f));
        Assert.Equal(0.01f, attack.AttackBoxSize.x);
        Assert.Equal(0.01f, attack.AttackBoxSize.y);
        attack.SetAttackDuration(0f);
        Assert.Equal(0.01f, attack.AttackDuration);

        attack.SetAttackDuration(0.85f);
        // ResetAttackState clears a swing under way, so a second J starts one at once.
        Press(KeyCode.J);
        attack.ResetAttackState();
        Assert.False(attack.IsAttacking);
        Assert.False(attack.IsInWindup);
        Press(KeyCode.J);
        Assert.True(attack.IsAttacking);

        // 0.9 s passes the 0.85 s swing; cutting the cooldown to 0.1 s while it runs ends it
        // within 0.12 s.
        Seconds(0.9f);
        Assert.True(attack.IsCoolingDown);
        attack.SetCooldownTime(0.1f);
        Seconds(0.12f);
        Assert.False(attack.IsCoolingDown);
    }

    [Fact]
    public void DeadBossStandsIdleUntilANewRound()
    {
        StartFight();
        var controller = Boss<BossAnimationController>();
        var animator = Child(Scenes.Fight.Boss, "Visual").GetComponent<Animator>();

        // One step after J, the Visual child's animator plays the Attack clip.
        Press(KeyCode.J);
        Engine.Step();
        Assert.Equal("Attack", animator.currentClip);

        // Death clears the clip and sets the animator speed back to 1, and PlayAttack is ignored
        // while dead.
        Boss<Health>().TakeDamage(1000);
        Assert.True(controller.IsDead);
        Assert.Null(animator.currentClip);
        Assert.Equal(1f, animator.speed);
        controller.PlayAttack();
        Engine.Step();
        Assert.Null(animator.currentClip);

        controller.ResetForNewRound();
        Assert.False(controller.IsDead);
        // After a new round, a multiplier of 0 still gives an animator speed of 0.1, and the
        // attack plays again.
        controller.SetAttackAnimationSpeedMultiplier(0f);
        controller.PlayAttack();
        Assert.Equal(0.1f, animator.speed);
        Engine.Step();
        Assert.Equal("Attack", animator.currentClip);
    }
}
