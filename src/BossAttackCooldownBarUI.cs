/*
 * Keeps a small screen-space bar above a target and fills it with the boss attack's cooldown
 * progress. Each frame, Update returns early if any required reference is missing. Otherwise it
 * moves the bar to the target's screen point plus an offset and shows both images only while
 * IsCoolingDown is true. It then sets the fill: an instant reset to zero when no cooldown is
 * running, otherwise a move toward CooldownProgress. Start hides the bar and empties the fill
 * before the first Update.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Показывает над боссом маленькую полоску времени до отката его атаки.
/// </summary>
public class BossAttackCooldownBarUI : MonoBehaviour
{
    [Header("Position")]
    [SerializeField] private Vector3 worldOffset = new Vector3(0f, 2.05f, 0f);

    [Header("References")]
    [SerializeField] private Transform target;
    [SerializeField] private BossAttack bossAttack;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Image fillImage;
    [SerializeField] private Camera worldCamera;

    [Header("Display")]
    [SerializeField] private bool smoothFill = true;
    [SerializeField] private float fillSpeed = 10f;

    // Запоминаем видимость, чтобы не записывать Image.enabled каждый кадр.
    private bool isVisible;
    /// <summary>
    /// Without this flag, the first SetVisible(false) would match isVisible's default of false and
    /// return early, so enabled would never be written.
    /// </summary>
    private bool hasVisibilityState;

    private void Awake()
    {
        if (worldCamera == null)
        {
            worldCamera = Camera.main;
        }
    }

    private void Start()
    {
        SetVisible(false);
        SetFill(0f, true);
    }

    private void Update()
    {
        if (target == null || bossAttack == null || fillImage == null || worldCamera == null)
        {
            return;
        }

        UpdatePosition();

        bool isCoolingDown = bossAttack.IsCoolingDown;
        SetVisible(isCoolingDown);

        if (!isCoolingDown)
        {
            // Resetting instantly means the next cooldown's fill starts from empty instead of
            // sliding down from the last value.
            SetFill(0f, true);
            return;
        }

        SetFill(bossAttack.CooldownProgress, false);
    }

    private void UpdatePosition()
    {
        transform.position = worldCamera.WorldToScreenPoint(target.position + worldOffset);
    }

    private void SetFill(float value, bool instant)
    {
        float targetFill = Mathf.Clamp01(value);

        if (instant || !smoothFill)
        {
            fillImage.fillAmount = targetFill;
            return;
        }

        // With fillSpeed 10 at 0.02 s per frame, the fill moves at most 0.2 per frame, so going
        // from empty to full takes five frames, or 0.1 s.
        fillImage.fillAmount = Mathf.MoveTowards(fillImage.fillAmount, targetFill, fillSpeed * Time.deltaTime);
    }

    private void SetVisible(bool visible)
    {
        // Состояние видимости одинаково почти каждый кадр.
        if (hasVisibilityState && isVisible == visible)
        {
            return;
        }

        isVisible = visible;
        hasVisibilityState = true;

        if (backgroundImage != null)
        {
            backgroundImage.enabled = visible;
        }

        if (fillImage != null)
        {
            fillImage.enabled = visible;
        }
    }
}
