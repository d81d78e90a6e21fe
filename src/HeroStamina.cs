/*
 * Tracks a stamina pool between 0 and its maximum: TrySpend takes a cost only when enough remains,
 * Recover adds a per-second rate scaled by the caller's time step, and GetNormalized reports the
 * fill as a fraction of the maximum.
 */
using UnityEngine;

/// <summary>
/// Hero stamina.
///
/// Used:
/// - to check attack availability
/// - to check dash availability
/// - to slowly recover stamina while fighting
/// </summary>
public class HeroStamina : MonoBehaviour
{
    [Header("Выносливость")]
    [SerializeField] private float maxStamina = 100f;
    [SerializeField] private float startStamina = 100f;

    [Header("Расход")]
    [SerializeField] private float attackCost = 20f;
    [SerializeField] private float dashCost = 30f;

    [Header("Восстановление")]
    [SerializeField] private float recoveryPerSecond = 25f;

    public float CurrentStamina { get; private set; }

    public float MaxStamina => maxStamina;
    public float AttackCost => attackCost;
    public float DashCost => dashCost;

    public bool IsEmpty => CurrentStamina <= 0f;
    public bool IsFull => CurrentStamina >= maxStamina;

    private void Awake()
    {
        // A start value above the max is capped: start 120 with max 100 gives 100.
        CurrentStamina = Mathf.Clamp(startStamina, 0f, maxStamina);
    }

    public bool HasEnough(float amount)
    {
        return CurrentStamina >= amount;
    }

    public bool TrySpend(float amount)
    {
        if (!HasEnough(amount))
        {
            Debug.Log($"Герою не хватает выносливости. Нужно: {amount:F0}, есть: {CurrentStamina:F0}.");
            return false;
        }

        // Spending exactly what remains is allowed and leaves 0: a cost of 20 with 20 left gives
        // 0.
        CurrentStamina -= amount;
        CurrentStamina = Mathf.Max(CurrentStamina, 0f);

        Debug.Log($"Герой потратил {amount:F0} выносливости. Осталось: {CurrentStamina:F0}/{maxStamina:F0}.");

        return true;
    }

    public void Recover(float deltaTime)
    {
        if (IsFull)
        {
            return;
        }

        // The caller passes the time step: 25 per second over 0.8 s restores 20, capped at the
        // max.
        CurrentStamina += recoveryPerSecond * deltaTime;
        CurrentStamina = Mathf.Min(CurrentStamina, maxStamina);
    }

    public void RestoreFull()
    {
        CurrentStamina = maxStamina;
    }

    public float GetNormalized()
    {
        // A zero or negative max reports empty instead of dividing by it.
        if (maxStamina <= 0f)
        {
            return 0f;
        }

        return CurrentStamina / maxStamina;
    }
}
