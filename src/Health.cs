/*
 * Tracks a character's hit points, starting at maxHealth in Awake without raising an event. The
 * methods that change health raise OnHealthChanged with the current and max values. TakeDamage
 * raises OnDied when health reaches zero, and a dead character then ignores further damage and
 * healing until Revive or RestoreFull.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    [Header("Health")]
    [SerializeField] private int maxHealth = 100;

    public int CurrentHealth { get; private set; }
    public int MaxHealth => maxHealth;
    public bool IsDead => CurrentHealth <= 0;

    public event System.Action<int, int> OnHealthChanged;
    public event System.Action OnDied;

    private void Awake()
    {
        CurrentHealth = maxHealth;
    }

    public void TakeDamage(int damage)
    {
        if (IsDead)
        {
            return;
        }

        CurrentHealth -= damage;
        // Floored at 0, so a character with 15 health taking 20 damage reads 0, not -5.
        CurrentHealth = Mathf.Max(CurrentHealth, 0);
        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);

        Debug.Log($"{gameObject.name} получил {damage} ед. урона. HP: {CurrentHealth}/{maxHealth}.");

        if (CurrentHealth <= 0)
        {
            Die();
        }
    }

    public void Heal(int amount)
    {
        if (IsDead)
        {
            return;
        }

        CurrentHealth += amount;
        CurrentHealth = Mathf.Min(CurrentHealth, maxHealth);
        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);

        Debug.Log($"{gameObject.name} восстановил здоровье на {amount} ед. HP: {CurrentHealth}/{maxHealth}.");
    }

    public void Revive(int healthAmount)
    {
        // Revive skips the IsDead check and clamps to at least 1: Revive(0) gives 1, and
        // Revive(500) with a max of 100 gives 100.
        CurrentHealth = Mathf.Clamp(healthAmount, 1, maxHealth);
        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);

        Debug.Log($"{gameObject.name} воскрес с {CurrentHealth}/{maxHealth} ед. HP.");
    }

    public void RestoreFull()
    {
        CurrentHealth = maxHealth;
        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    public void IncreaseMaxHealth(int amount, bool healToFull)
    {
        if (amount <= 0)
        {
            return;
        }

        maxHealth += amount;

        if (healToFull)
        {
            CurrentHealth = maxHealth;
        }
        else
        {
            // Without a full heal, current health is only kept within the new range, not raised.
            CurrentHealth = Mathf.Clamp(CurrentHealth, 0, maxHealth);
        }

        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    // Значение от 0 до 1.
    public float GetNormalized()
    {
        if (MaxHealth <= 0)
        {
            return 0f;
        }

        return Mathf.Clamp01((float)CurrentHealth / MaxHealth);
    }

    private void Die()
    {
        Debug.Log(gameObject.name + " погиб.");
        OnDied?.Invoke();
    }
}
