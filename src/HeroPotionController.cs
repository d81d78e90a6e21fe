/*
 * Drinks one potion per round when health first drops to a set fraction. It listens to the Health
 * change event and, on the first qualifying change, starts a coroutine that stops and locks
 * movement, plays the heal animation, waits for the drink delay and then applies the potion: a
 * full heal, or debuff multipliers on movement, attack and the AI. ResetForNewRound picks the next
 * mode, allows another drink and clears the multipliers.
 */
using System.Collections;
using UnityEngine;

public class HeroPotionController : MonoBehaviour
{
    public enum PotionMode
    {
        Heal,
        Debuff
    }

    [Header("References")]
    [SerializeField] private Health health;
    [SerializeField] private HeroMovement movement;
    [SerializeField] private HeroAttack attack;
    [SerializeField] private HeroAI ai;
    [SerializeField] private HeroAnimatorDriver animatorDriver;
    [SerializeField] private PotionMode mode;

    [Header("Trigger")]
    [SerializeField, Range(0.05f, 0.95f)] private float useAtHealthPercent = 0.5f;

    [Header("Animation")]
    [SerializeField] private float healAnimationDelay = 0.65f;
    [SerializeField] private bool lockMovementWhileDrinking = true;

    [Header("Debuff Potion")]
    [SerializeField, Range(0.1f, 1f)] private float debuffMoveSpeedMultiplier = 0.65f;
    [SerializeField, Range(0.1f, 1f)] private float debuffDamageMultiplier = 0.55f;
    [SerializeField, Min(1f)] private float debuffReactionDelayMultiplier = 1.8f;

    /// <summary>
    /// Set when the drink starts, not when it finishes, so a drink cut short still counts for the
    /// round.
    /// </summary>
    private bool usedThisRound;
    private Coroutine potionRoutine;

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

        if (ai == null)
        {
            ai = GetComponent<HeroAI>();
        }

        if (animatorDriver == null)
        {
            animatorDriver = GetComponent<HeroAnimatorDriver>();
        }
    }

    private void OnEnable()
    {
        if (health != null)
        {
            // Subscribed in OnEnable and removed in OnDisable, so a disabled hero reacts to no
            // health changes.
            health.OnHealthChanged += HandleHealthChanged;
        }
    }

    private void OnDisable()
    {
        if (health != null)
        {
            health.OnHealthChanged -= HandleHealthChanged;
        }

        if (potionRoutine != null)
        {
            StopCoroutine(potionRoutine);
            potionRoutine = null;
        }

        if (lockMovementWhileDrinking && movement != null && health != null && !health.IsDead)
        {
            // A dead hero's movement stays locked.
            movement.SetMovementLocked(false);
        }

        // The driver ignores this while dead or frozen.
        animatorDriver?.UnlockAction();
    }

    public void ResetForNewRound(PotionMode newMode)
    {
        mode = newMode;
        usedThisRound = false;

        if (potionRoutine != null)
        {
            StopCoroutine(potionRoutine);
            potionRoutine = null;
        }

        movement?.ResetGameplayModifiers();
        attack?.ResetGameplayModifiers();
        ai?.ResetGameplayModifiers();
    }

    private void HandleHealthChanged(int currentHealth, int maxHealth)
    {
        if (usedThisRound)
        {
            return;
        }

        if (potionRoutine != null)
        {
            return;
        }

        if (health == null || health.IsDead)
        {
            return;
        }

        if (maxHealth <= 0)
        {
            return;
        }

        // Example: 50 of 100 gives 0.5, which triggers at the default 0.5; 51 of 100 does not.
        float healthRatio = (float)currentHealth / maxHealth;

        if (healthRatio > useAtHealthPercent)
        {
            return;
        }

        usedThisRound = true;
        potionRoutine = StartCoroutine(UsePotionRoutine());
    }

    private IEnumerator UsePotionRoutine()
    {
        if (lockMovementWhileDrinking && movement != null)
        {
            movement.Stop();
            movement.SetMovementLocked(true);
        }

        // PlayHeal ignores the action lock, so drinking can interrupt an attack or roll animation.
        animatorDriver?.PlayHeal();

        if (healAnimationDelay > 0f)
        {
            yield return new WaitForSeconds(healAnimationDelay);
        }

        // Death during the delay cancels the effect.
        if (health != null && !health.IsDead)
        {
            ApplyPotionEffect();
        }

        if (lockMovementWhileDrinking && movement != null && health != null && !health.IsDead)
        {
            movement.SetMovementLocked(false);
        }

        animatorDriver?.UnlockAction();
        potionRoutine = null;
    }

    private void ApplyPotionEffect()
    {
        if (mode == PotionMode.Heal)
        {
            health.RestoreFull();
            Debug.Log("Hero used a healing potion and restored full HP after the drink animation.");
            return;
        }

        movement?.SetMoveSpeedMultiplier(debuffMoveSpeedMultiplier);
        attack?.SetDamageMultiplier(debuffDamageMultiplier);
        // The debuff slows movement and cuts damage; HeroAI receives the reaction delay
        // multiplier, at least 1 in the inspector.
        ai?.SetReactionDelayMultiplier(debuffReactionDelayMultiplier);
        Debug.Log("Hero drank the debuff potion: slower movement, slower reaction, lower damage.");
    }
}
