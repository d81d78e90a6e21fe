/*
 * Runs one hero attack at a time: TryAttack checks CanAttack, plays the attack sound and starts a
 * coroutine that asks the animator driver for a random attack, then waits for the clip's finish
 * event or a safety timeout. Damage lands only when the clip's hit event calls AnimationHit during
 * that wait, as a box overlap at the attack point. After the wait the cooldown starts, so attacks
 * are spaced by clip length plus cooldown. A damage multiplier scales the base damage saved on
 * Awake.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Hero basic attack through hitbox + Animation Event.
///
/// This script does not wait for 1 second.
/// Damage is applied by AnimationHit() from the hero animation clip.
/// AnimationFinished() ends the attack state.
///
/// Expected methods from animation clip:
/// - AnimationHit: damage frame
/// - AnimationFinished: final frame
/// </summary>
public class HeroAttack : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform attackPoint;
    [SerializeField] private HeroAnimatorDriver animatorDriver;

    [Header("Attack Settings")]
    [SerializeField] private Vector2 attackBoxSize = new Vector2(1.2f, 1.4f);
    [SerializeField] private LayerMask targetLayer;
    [SerializeField] private int damage = 15;

    [Header("Debug")]
    [SerializeField] private bool drawAttackGizmo = true;
    [SerializeField] private Color attackGizmoColor = new Color(0.05f, 0.8f, 1f, 0.28f);

    [Header("Timing")]
    [SerializeField] private float cooldownTime = 0.8f;
    [SerializeField] private float animationSafetyTimeout = 1.4f;

    private bool isAttacking;
    private bool attackFinished;
    private int baseDamage;
    /// <summary>
    /// Counts down in Update; it is set only when an attack ends, not when it starts.
    /// </summary>
    private float cooldownTimer;

    public bool IsAttacking => isAttacking;
    public int Damage => damage;

    private void Awake()
    {
        // Saved before any multiplier, so SetDamageMultiplier and ResetGameplayModifiers scale
        // from the inspector value.
        baseDamage = damage;

        if (animatorDriver == null)
        {
            animatorDriver = GetComponent<HeroAnimatorDriver>();
        }
    }

    private void Update()
    {
        if (cooldownTimer > 0f)
        {
            cooldownTimer -= Time.deltaTime;
        }
    }

    private void OnDisable()
    {
        // The attack coroutine stops with the object and never reaches its end, so the attack is
        // ended here; otherwise CanAttack would fail for good once the object is back. The lock is
        // released only for a running attack, since it may belong to a roll or the potion.
        if (isAttacking && animatorDriver != null)
        {
            animatorDriver.UnlockAction();
        }

        isAttacking = false;
    }

    public void SetDamageMultiplier(float multiplier)
    {
        // Rounds to whole damage and floors at 0: base 15 with 0.55 gives 8.25, stored as 8; a
        // negative multiplier gives 0.
        damage = Mathf.Max(0, Mathf.RoundToInt(baseDamage * Mathf.Max(0f, multiplier)));
    }

    public void ResetGameplayModifiers()
    {
        damage = baseDamage;
    }

    public bool CanAttack()
    {
        // The driver lock also covers roll, heal and freeze, so the hero cannot attack during any
        // of them.
        bool locked = animatorDriver != null && animatorDriver.IsLockedByAction;
        return !isAttacking && cooldownTimer <= 0f && !locked;
    }

    public bool IsTargetInRange(Transform target)
    {
        if (target == null || attackPoint == null)
        {
            return false;
        }

        Collider2D[] hits = Physics2D.OverlapBoxAll(
            attackPoint.position,
            attackBoxSize,
            GetAttackAngle(),
            targetLayer
        );

        for (int i = 0; i < hits.Length; i++)
        {
            // A collider on a child of the target also counts, so targets built from several
            // colliders match.
            if (hits[i].transform == target || hits[i].transform.IsChildOf(target))
            {
                return true;
            }
        }

        return false;
    }

    public void TryAttack()
    {
        if (!CanAttack())
        {
            return;
        }

        GameAudioManager.Instance?.PlayHeroAttackSound();

        StartCoroutine(AttackRoutine());
    }

    // Called from Animation Event.
    public void AnimationHit()
    {
        // Events from clips that play outside an attack started here are ignored.
        if (!isAttacking)
        {
            return;
        }

        DealDamage();
    }

    // Called from Animation Event.
    public void AnimationFinished()
    {
        if (!isAttacking)
        {
            return;
        }

        // This lets AttackRoutine leave its wait; the lock is released now, but isAttacking stays
        // true until the coroutine's next step, so CanAttack stays false for at least that frame.
        attackFinished = true;

        if (animatorDriver != null)
        {
            animatorDriver.UnlockAction();
        }
    }

    private IEnumerator AttackRoutine()
    {
        isAttacking = true;
        attackFinished = false;

        if (animatorDriver != null)
        {
            // The driver returns -1 when dead, frozen or already locked; the attack then ends at
            // once and still starts the cooldown.
            int attackIndex = animatorDriver.PlayRandomAttack();

            if (attackIndex < 0)
            {
                attackFinished = true;
            }
        }
        else
        {
            Debug.LogWarning("HeroAttack: HeroAnimatorDriver не назначен. Урон будет нанесён без анимации.");
            // Without a driver there is no clip and so no events, so damage is dealt immediately.
            DealDamage();
            attackFinished = true;
        }

        float timer = 0f;

        // With the default 1.4 s timeout, a clip lacking the finish event still ends the attack
        // after about 1.4 s.
        while (!attackFinished && timer < animationSafetyTimeout)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        if (!attackFinished)
        {
            Debug.LogWarning("HeroAttack: атака завершена по safety timeout. Проверь Animation Event HeroAttackFinished.");

            if (animatorDriver != null)
            {
                // The lock taken by PlayRandomAttack is released here because the finish event
                // never did.
                animatorDriver.UnlockAction();
            }
        }

        // Example: a 0.6 s clip plus the 0.8 s cooldown allows the next attack about 1.4 s after
        // the first starts.
        cooldownTimer = cooldownTime;
        isAttacking = false;
    }

    private void DealDamage()
    {
        if (attackPoint == null)
        {
            Debug.LogWarning("HeroAttack: attackPoint не назначен.");
            return;
        }

        Collider2D[] hits = Physics2D.OverlapBoxAll(
            attackPoint.position,
            attackBoxSize,
            GetAttackAngle(),
            targetLayer
        );

        if (hits.Length == 0)
        {
            Debug.Log("Герой промахнулся.");
            return;
        }

        for (int i = 0; i < hits.Length; i++)
        {
            // Health may sit on a parent of the hit collider.
            Health health = hits[i].GetComponentInParent<Health>();

            if (health != null)
            {
                health.TakeDamage(damage);
                GameFeelManager.Instance?.PlayHitFeedback();
                // Only the first collider in the returned array with a Health takes damage, so one
                // swing damages at most one target; colliders without Health are logged and
                // skipped.
                return;
            }

            Debug.Log("Герой попал по объекту без компонента Health.");
        }
    }

    private void OnDrawGizmos()
    {
        DrawAttackGizmo(false);
    }

    private void OnDrawGizmosSelected()
    {
        DrawAttackGizmo(true);
    }

    private void DrawAttackGizmo(bool selected)
    {
        if (!drawAttackGizmo && !selected)
        {
            return;
        }

        if (attackPoint == null)
        {
            return;
        }

        Matrix4x4 previousMatrix = Gizmos.matrix;
        Color previousColor = Gizmos.color;

        Gizmos.matrix = Matrix4x4.TRS(
            attackPoint.position,
            Quaternion.Euler(0f, 0f, GetAttackAngle()),
            Vector3.one
        );

        Color fillColor = attackGizmoColor;
        // A selected object gets at least 0.35 alpha so the fill stays visible; the outline below
        // is drawn fully opaque.
        fillColor.a = selected ? Mathf.Max(fillColor.a, 0.35f) : fillColor.a;
        Gizmos.color = fillColor;
        Gizmos.DrawCube(Vector3.zero, attackBoxSize);

        Color wireColor = attackGizmoColor;
        wireColor.a = 1f;
        Gizmos.color = wireColor;
        Gizmos.DrawWireCube(Vector3.zero, attackBoxSize);

        // Gizmo matrix and colour are shared by all gizmo drawing, so they are restored for the
        // drawing that follows.
        Gizmos.matrix = previousMatrix;
        Gizmos.color = previousColor;
    }

    private float GetAttackAngle()
    {
        // The box rotates with the attack point's z angle, the same angle used for the damage
        // overlap, so the gizmo matches what is checked.
        return attackPoint != null ? attackPoint.eulerAngles.z : 0f;
    }
}
