/*
 * Checks the hero's own fight as frames advance: walking to the boss, striking through the attack
 * clip's events on stamina, rolling past the boss's swing when it reacts in time, the potion,
 * freezing, death and the locks of the animator driver. The boss acts only on key presses, so each
 * boss swing in these tests starts on a chosen frame.
 */
using UnityEngine;
using Xunit;

public class HeroTests : SceneTest
{
    [Fact]
    public void HeroWalksToTheBossAndHitsItThroughTheClipEventsSpendingStamina()
    {
        StartFight();
        // 0.3 s in, the hero is walking left toward the boss and faces it.
        Seconds(0.3f);
        Assert.True(HeroX < 2f);
        Assert.Equal(-1, Hero<HeroMovement>().FacingDirection);

        // By 0.75 s it has stopped between 1.5 and 2.1 units from the boss and begun an attack,
        // spending stamina and playing its sound.
        Seconds(0.45f);
        float stopped = HeroX;
        Assert.InRange(stopped - BossX, 1.5f, 2.1f);
        Assert.True(Hero<HeroAttack>().IsAttacking);
        Assert.True(Hero<HeroStamina>().CurrentStamina < 100f);
        Assert.Contains("[audio] HeroAttack", Log.ToString());

        // 0.6 s later one hit has landed, 200 - 15 = 185, with 15 being the hero's normal damage,
        // and the hero has not moved.
        Seconds(0.6f);
        Assert.Equal(185, Boss<Health>().CurrentHealth);
        Assert.Equal(stopped, HeroX);
    }

    [Fact]
    public void HeroDeactivatedMidAttackOrFreezeActsAgainOnceBack()
    {
        StartFight();
        HeroWalksIn();
        Assert.True(Hero<HeroAttack>().IsAttacking);

        // Switching the hero off and on in mid-attack lets it attack again, and it does the same
        // for a freeze.
        Scenes.Fight.Hero.SetActive(false);
        Scenes.Fight.Hero.SetActive(true);
        Assert.True(Hero<HeroAttack>().CanAttack());

        Hero<HeroAI>().Freeze(5f);
        Scenes.Fight.Hero.SetActive(false);
        Scenes.Fight.Hero.SetActive(true);
        Assert.False(Hero<HeroAnimatorDriver>().IsFrozen);
        Assert.True(Hero<HeroAttack>().CanAttack());
    }

    [Fact]
    public void HeroWithoutStaminaDoesNotAttack()
    {
        StartFight();
        // Spending all 100 stamina first leaves the hero unable to strike once it walks in.
        Hero<HeroStamina>().TrySpend(100f);
        HeroWalksIn();
        Assert.False(Hero<HeroAttack>().IsAttacking);
        Assert.Equal(200, Boss<Health>().CurrentHealth);
    }

    [Fact]
    public void HeroRollsBehindTheBossWhenItsReactionIsInTime()
    {
        StartFight();
        HeroWalksIn();
        float stamina = Hero<HeroStamina>().CurrentStamina;

        // The roll starts between 0.25 s and 0.35 s after J, before the boss's hit lands.
        Press(KeyCode.J);
        Seconds(0.25f);
        Assert.False(Hero<HeroDash>().IsDashing);
        Seconds(0.1f);
        Assert.True(Hero<HeroDash>().IsDashing);
        // It ends 1.75 to 1.85 units on the boss's far side, turned back to face it, unhurt and
        // with stamina spent, while the boss logs its miss.
        Seconds(0.5f);

        Assert.InRange(HeroX - BossX, -1.85f, -1.75f);
        Assert.Equal(1, Hero<HeroMovement>().FacingDirection);
        Assert.Equal(100, Hero<Health>().CurrentHealth);
        Assert.True(Hero<HeroStamina>().CurrentStamina < stamina);
        Assert.Contains("Босс промахнулся.", Log.ToString());
    }

    [Fact]
    public void DebuffedHeroReactsTooLateTakesTheHitAndDashesAway()
    {
        StartFight();
        var potion = Hero<HeroPotionController>();
        // The debuff potion is drunk after the 50 damage, and by 0.7 s the speed has fallen from 6
        // to 3.9 and the damage from 15 to 8.
        potion.ResetForNewRound(HeroPotionController.PotionMode.Debuff);
        Hero<Health>().TakeDamage(50);
        Seconds(0.7f);
        Assert.Equal(3.9f, Hero<HeroMovement>().MoveSpeed, 3);
        Assert.Equal(8, Hero<HeroAttack>().Damage);
        Seconds(1f);

        Press(KeyCode.J);
        // The hit lands between 0.44 s and 0.5 s after J and takes 50 to 30; the hero reacts too
        // late and dashes more than one unit right within 0.2 s.
        Seconds(0.44f);
        float x = HeroX;
        Seconds(0.06f);
        Assert.Equal(30, Hero<Health>().CurrentHealth);
        Assert.True(Hero<HeroDash>().IsDashing);
        Seconds(0.2f);
        Assert.True(HeroX > x + 1f);

        // A new round with the heal potion restores 6 and 15, and the next J is rolled past, so
        // the hero ends left of the boss and still at 30.
        potion.ResetForNewRound(HeroPotionController.PotionMode.Heal);
        Assert.Equal(6f, Hero<HeroMovement>().MoveSpeed);
        Assert.Equal(15, Hero<HeroAttack>().Damage);
        Seconds(2f);
        Press(KeyCode.J);
        Seconds(0.5f);
        Assert.True(HeroX < BossX);
        Assert.Equal(30, Hero<Health>().CurrentHealth);
    }

    [Fact]
    public void HealPotionRestoresHalfHealthAfterTheDrinkOncePerRound()
    {
        StartFight();
        var health = Hero<Health>();

        // At 60 health no potion is drunk.
        health.TakeDamage(40);
        Seconds(1f);
        Assert.Equal(60, health.CurrentHealth);

        // At 50 health the potion is drunk: health is still 50 after 0.6 s and back at 100 by 0.7
        // s.
        health.TakeDamage(10);
        Seconds(0.6f);
        Assert.Equal(50, health.CurrentHealth);
        Seconds(0.1f);
        Assert.Equal(100, health.CurrentHealth);

        // The next drop, to 40, gets nothing, as the potion is spent for the round.
        health.TakeDamage(60);
        Seconds(1f);
        Assert.Equal(40, health.CurrentHealth);

        // A new round makes the potion available again, and one point of damage from 40 is enough
        // for it to bring health back to 100.
        Hero<HeroPotionController>().ResetForNewRound(HeroPotionController.PotionMode.Heal);
        health.TakeDamage(1);
        Seconds(1f);
        Assert.Equal(100, health.CurrentHealth);
    }

    [Fact]
    public void FrozenHeroNeitherAttacksNorReactsAndANewFreezeRestartsTheTime()
    {
        StartFight();
        HeroWalksIn();
        Seconds(1f);
        var ai = Hero<HeroAI>();
        // The second Freeze restarts the time, so the freeze ends 1 s after this call rather than
        // 0.5 s; 0.8 s after J the hero is still frozen, neither rolls nor strikes, and takes the
        // hit from 100 to 80.
        ai.Freeze(1f);
        Seconds(0.5f);
        ai.Freeze(1f);
        int bossHealth = Boss<Health>().CurrentHealth;

        Press(KeyCode.J);
        Seconds(0.8f);
        Assert.True(Hero<HeroAnimatorDriver>().IsFrozen);
        Assert.False(Hero<HeroDash>().IsDashing);
        Assert.Equal(80, Hero<Health>().CurrentHealth);
        Assert.Equal(bossHealth, Boss<Health>().CurrentHealth);

        // 1.1 s after the second Freeze it has ended.
        Seconds(0.3f);
        Assert.False(Hero<HeroAnimatorDriver>().IsFrozen);
    }

    [Fact]
    public void DeadHeroPlaysDeathStaysLockedAndCannotBeFrozen()
    {
        StartFight();
        Seconds(0.2f);
        // 1000 damage kills the hero, and after one step the Death clip plays and the driver
        // reports it dead.
        Hero<Health>().TakeDamage(1000);
        Engine.Step();
        float x = HeroX;

        Assert.True(Hero<HeroAnimatorDriver>().IsDead);
        Assert.Equal("Death", Child(Scenes.Fight.Hero, "Visuals").GetComponent<Animator>().currentClip);
        // A dead hero cannot be frozen, does not move and has its overhead bar hidden.
        Hero<HeroAI>().Freeze(1f);
        Assert.False(Hero<HeroAnimatorDriver>().IsFrozen);
        Seconds(1f);
        Assert.Equal(x, HeroX);
        Assert.False(Scenes.Fight.HeroOverheadBar.gameObject.activeSelf);
    }

    [Fact]
    public void HeroStopsWhenTheBossIsDead()
    {
        StartFight();
        Seconds(0.2f);
        // Once the boss is dead, the hero stops where it is.
        Boss<Health>().TakeDamage(1000);
        Engine.Step(2);
        float x = HeroX;
        Seconds(0.5f);
        Assert.Equal(x, HeroX);
    }

    [Fact]
    public void AnimatorDriverRefusesActionsWhileLockedAndResetsForANewRound()
    {
        StartFight();
        var driver = Hero<HeroAnimatorDriver>();

        // PlayRandomAttack returns an attack index from 0 to 2, or -1 while an action holds the
        // lock; freezing and then unfreezing clears that lock.
        Assert.InRange(driver.PlayRandomAttack(), 0, 2);
        Assert.Equal(-1, driver.PlayRandomAttack());
        driver.SetFrozen(true);
        driver.SetFrozen(false);
        Assert.False(driver.IsLockedByAction);

        // After death, SetFrozen is ignored and UnlockAction leaves the lock on until
        // ResetForNewRound.
        driver.PlayDeath();
        driver.SetFrozen(true);
        driver.UnlockAction();
        Assert.False(driver.IsFrozen);
        Assert.True(driver.IsLockedByAction);

        driver.ResetForNewRound();
        Assert.False(driver.IsDead);
        Assert.InRange(driver.PlayRandomAttack(), 0, 2);
    }
}
