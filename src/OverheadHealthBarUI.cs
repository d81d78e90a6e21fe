using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Показывает маленькую полоску здоровья над объектом.
/// Вешается на отдельный Canvas-полоску врага.
/// </summary>
public class OverheadHealthBarUI : MonoBehaviour
{
    [Header("Позиция")]
    [SerializeField] private Vector3 worldOffset = new Vector3(0f, 1.4f, 0f);

    [Header("Ссылки")]
    [SerializeField] private Transform target;   // над кем находится полоска (Transform врага)
    [SerializeField] private Health health;      // здоровье, которое показываем
    [SerializeField] private Image fillImage;    // Filled image полоски
    [SerializeField] private Camera worldCamera; // камера для WorldToScreenPoint

    [Header("Отображение")]
    [SerializeField] private bool hideWhenDead = true; // скрывать полоску у мёртвого врага
    [SerializeField] private bool smoothFill = true;   // плавное изменение полоски
    [SerializeField] private float fillSpeed = 8f;     // скорость плавного заполнения

    /// <summary>
    /// Kept in 0..1 only as far as health.GetNormalized returns that range.
    /// </summary>
    private float targetFillAmount = 1f; // целевое значение полоски (0..1)

    private void Awake()
    {
        if (worldCamera == null)
        {
            worldCamera = Camera.main;
        }

        // Subscribed for the bar's whole life, not in OnEnable: a bar hidden on death gets no
        // Update, so only this event can show it again when the health comes back.
        if (health != null)
        {
            health.OnHealthChanged += HandleHealthChanged;
        }
    }

    private void OnDestroy()
    {
        if (health != null)
        {
            health.OnHealthChanged -= HandleHealthChanged;
        }
    }

    private void HandleHealthChanged(int currentHealth, int maxHealth)
    {
        if (hideWhenDead && currentHealth > 0)
        {
            gameObject.SetActive(true);
        }
    }

    // Запоминаем целевое значение и сразу ставим полоску без лишней анимации.
    private void OnEnable()
    {
        // OnEnable runs after Awake, but the camera is not needed for the snap.
        SnapToHealthFill();
    }

    private void Update()
    {
        // Если ссылок нет — ничего не делаем
        if (target == null || health == null || fillImage == null || worldCamera == null)
            return;

        // Position runs before fill and visibility, so a bar deactivated this frame still ends up
        // at the enemy's current position.
        UpdatePosition();
        UpdateHealthFill();
        UpdateVisibility();
    }

    private void UpdatePosition()
    {
        // Позиция над врагом
        Vector3 screenPosition = worldCamera.WorldToScreenPoint(target.position + worldOffset);
        // Ставим полоску над врагом на экране
        transform.position = screenPosition;
    }

    // Сразу ставим полоску в текущее значение без анимации.
    private void SnapToHealthFill()
    {
        if (health == null || fillImage == null)
            return;

        targetFillAmount = health.GetNormalized();
        fillImage.fillAmount = targetFillAmount;
    }

    // Обновляем цель и плавно двигаем к ней полоску.
    private void UpdateHealthFill()
    {
        targetFillAmount = health.GetNormalized();

        // Обычная смена полоски без плавности.
        if (!smoothFill)
        {
            fillImage.fillAmount = targetFillAmount;
            return;
        }

        fillImage.fillAmount = Mathf.MoveTowards(
            fillImage.fillAmount,
            targetFillAmount,
            fillSpeed * Time.deltaTime
        );
    }

    private void UpdateVisibility()
    {
        // Не трогаем активность, если скрывать полоску не нужно.
        if (!hideWhenDead)
        {
            return;
        }

        // Полоска исчезает вместе с врагом, когда здоровье закончилось
        gameObject.SetActive(health.GetNormalized() > 0f);
    }
}
