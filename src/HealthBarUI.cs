using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Простой скрипт: показывает здоровье в полоске.
/// Вешать на Canvas/Panel полоски здоровья.
/// </summary>
public class HealthBarUI : MonoBehaviour
{
    [Header("Ссылки")]
    [SerializeField] private Health health;   // здоровье, которое показываем
    [SerializeField] private Image fillImage; // Filled image полоски

    [Header("Плавность")]
    [SerializeField] private bool smoothFill = true; // плавное изменение полоски
    [SerializeField] private float fillSpeed = 8f;   // скорость плавного заполнения

    /// <summary>
    /// Stays at 1 while health or fillImage is unassigned.
    /// </summary>
    private float targetFillAmount = 1f; // на сколько полоска должна быть заполнена

    // При включении сразу ставим полоску в текущее значение здоровья.
    private void OnEnable()
    {
        UpdateTargetFill();
        SnapToTargetFill();
    }

    /// <summary>
    /// Targets are refreshed every frame rather than on damage events.
    /// </summary>
    private void Update()
    {
        if (fillImage == null)
            return;

        UpdateTargetFill();

        // Обычная смена полоски без плавности.
        if (!smoothFill)
        {
            fillImage.fillAmount = targetFillAmount;
            return;
        }

        // Example: fillSpeed 8 closes a full-bar gap in 0.125 s, and half a bar in about 0.06 s.
        fillImage.fillAmount = Mathf.MoveTowards(
            fillImage.fillAmount,
            targetFillAmount,
            fillSpeed * Time.deltaTime
        );
    }

    private void UpdateTargetFill()
    {
        if (health == null || fillImage == null)
            return;

        targetFillAmount = health.GetNormalized();
    }

    private void SnapToTargetFill()
    {
        if (fillImage == null)
            return;

        fillImage.fillAmount = targetFillAmount;
    }
}
