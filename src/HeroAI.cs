/*
 * Drives the hero each frame and in reply to events. Update recovers stamina, stops when the boss
 * is missing or dead, leaves movement alone while an attack or dash runs, attacks when the boss is
 * in range and stamina allows, and otherwise walks toward the boss. OnEnable subscribes to the
 * boss's wind-up and to the hero's own health. A wind-up starts a delayed roll behind the boss, a
 * health drop starts a dash away, and death locks movement. Both dashes pay through
 * TrySpendDashStamina, and the isFrozen flag set by Freeze halts all of this until EndFreeze or
 * death clears it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Fights as the hero: walks to the boss and attacks in range, rolls behind the boss on its wind-up
/// when the reaction comes in time, and dashes away when a boss hit lands. Can be frozen.
/// </summary>
public class HeroAI : MonoBehaviour
{
    [Header("Boss")]
    [SerializeField] private Transform boss;
    [SerializeField] private BossAttack bossAttack;
    [SerializeField] private Health bossHealth;

    [Header("References")]
    [SerializeField] private Health health;
    [SerializeField] private HeroMovement movement;
    [SerializeField] private HeroAttack attack;
    [SerializeField] private HeroDash dash;
    [SerializeField] private HeroStamina stamina;
    [SerializeField] private HeroAnimatorDriver animatorDriver;

    [Header("Reaction")]
    [Tooltip("Seconds from the boss's wind-up to the roll behind it.")]
    [SerializeField] private float reactionDelay = 0.3f;
    [SerializeField] private float behindDistance = 1.8f;

    /// <summary>
    /// Scales reactionDelay: at 2 the roll comes 0.6 s after the wind-up instead of 0.3 s.
    /// </summary>
    private float reactionDelayMultiplier = 1f;
    /// <summary>
    /// Last health seen, compared with each new value to tell a hit from a heal.
    /// </summary>
    private int previousHealth;
    private bool isFrozen;
    private Coroutine freezeRoutine;

    /// <summary>
    /// Unset references are taken from this GameObject; Awake runs before OnEnable, which needs
    /// health in order to subscribe.
    /// </summary>
    private void Awake()
    {
        if (health == null)
        {
            health = GetComponent<Health>();
        }

        if (movement == null)
        {
            movement = GetComponent<HeroMovement>();
        }

        if (attack == null)
        {
            attack = GetComponent<HeroAttack>();
        }

        if (dash == null)
        {
            dash = GetComponent<HeroDash>();
        }

        if (stamina == null)
        {
            stamina = GetComponent<HeroStamina>();
        }

        if (animatorDriver == null)
        {
            animatorDriver = GetComponent<HeroAnimatorDriver>();
        }
    }

    private void OnEnable()
    {
        if (bossAttack != null)
        {
            bossAttack.OnWindupStarted += HandleWindupStarted;
        }

        if (health != null)
        {
            // Snapshot taken at subscription, so the first change compares against the health at
            // that moment.
            previousHealth = health.CurrentHealth;
            health.OnHealthChanged += HandleHealthChanged;
            health.OnDied += HandleDied;
        }
    }

    private void OnDisable()
    {
        if (bossAttack != null)
        {
            bossAttack.OnWindupStarted -= HandleWindupStarted;
        }

        if (health != null)
        {
            health.OnHealthChanged -= HandleHealthChanged;
            health.OnDied -= HandleDied;
        }

        // The freeze coroutine stops with the object, so the freeze is lifted here; otherwise the
        // hero would stay frozen once the object is back.
        if (freezeRoutine != null)
        {
            EndFreeze();
        }
    }

    private void Update()
    {
        // A frozen or dead hero does nothing here, not even recover stamina.
        if (isFrozen || health == null || health.IsDead)
        {
            return;
        }

        stamina?.Recover(Time.deltaTime);

        if (boss == null || (bossHealth != null && bossHealth.IsDead))
        {
            movement.Stop();
            return;
        }

        // An attack or a dash owns the hero's movement until it ends.
        if (attack.IsAttacking || (dash != null && dash.IsDashing))
        {
            return;
        }

        if (attack.IsTargetInRange(boss))
        {
            movement.Stop();

            // Both the attack's own check and the stamina cost must pass; otherwise the hero
            // stands in range and waits.
            if (attack.CanAttack() && stamina != null && stamina.HasEnough(stamina.AttackCost))
            {
                stamina.TrySpend(stamina.AttackCost);
                attack.TryAttack();
            }

            return;
        }

        // Walks toward the boss; when both share the same x the direction is -1.
        movement.Move(boss.position.x > transform.position.x ? 1f : -1f);
    }

    public void Freeze(float duration)
    {
        if (health != null && health.IsDead)
        {
            return;
        }

        // A new freeze restarts the time.
        if (freezeRoutine != null)
        {
            StopCoroutine(freezeRoutine);
        }

        freezeRoutine = StartCoroutine(FreezeRoutine(duration));
    }

    public void SetReactionDelayMultiplier(float multiplier)
    {
        // Negative values clamp to 0, which makes the reaction delay zero.
        reactionDelayMultiplier = Mathf.Max(0f, multiplier);
    }

    public void ResetGameplayModifiers()
    {
        reactionDelayMultiplier = 1f;
    }

    private IEnumerator FreezeRoutine(float duration)
    {
        isFrozen = true;
        movement?.SetMovementLocked(true);
        animatorDriver?.SetFrozen(true);

        yield return new WaitForSeconds(duration);

        EndFreeze();
    }

    private void EndFreeze()
    {
        isFrozen = false;
        movement?.SetMovementLocked(false);
        animatorDriver?.SetFrozen(false);
        freezeRoutine = null;
    }

    private void HandleWindupStarted()
    {
        StartCoroutine(ReactToWindup());
    }

    private IEnumerator ReactToWindup()
    {
        // The multiplier is read once when the wait starts, so a later change does not affect a
        // reaction already waiting.
        yield return new WaitForSeconds(reactionDelay * reactionDelayMultiplier);

        // A reaction that comes after the hit does nothing.
        if (bossAttack.IsInWindup && TrySpendDashStamina())
        {
            dash.DashBehindTarget(boss, behindDistance);
        }
    }

    private void HandleHealthChanged(int currentHealth, int maxHealth)
    {
        // Only a drop counts as a hit; a heal just updates the stored value.
        bool tookHit = currentHealth < previousHealth;
        previousHealth = currentHealth;

        if (tookHit && !health.IsDead && TrySpendDashStamina())
        {
            dash.DashAwayFrom(boss);
        }
    }

    private bool TrySpendDashStamina()
    {
        // Any of these blocks a dash, including one already in progress, so a second reaction
        // during a dash does nothing.
        if (isFrozen || health.IsDead || dash == null || dash.IsDashing || stamina == null)
        {
            return false;
        }

        // Affordability is checked before spending, so too little stamina spends nothing.
        return stamina.HasEnough(stamina.DashCost) && stamina.TrySpend(stamina.DashCost);
    }

    private void HandleDied()
    {
        if (freezeRoutine != null)
        {
            StopCoroutine(freezeRoutine);
            freezeRoutine = null;
        }

        isFrozen = false;
        // Death ends the freeze without EndFreeze: movement stays locked and the death animation
        // plays instead.
        movement?.SetMovementLocked(true);
        animatorDriver?.PlayDeath();
    }
}
