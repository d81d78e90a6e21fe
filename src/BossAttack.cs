/*
 * Runs the boss's key-driven attack and freeze ability. Update counts down both cooldowns and
 * reads the keys. An attack press starts a coroutine that flags the attack, plays the animation,
 * waits attackDuration, then ends the attack and starts the cooldown. Damage comes from an
 * animation event, forwarded by BossAnimationEventRelay, which ends the windup and checks a box at
 * attackPoint. The freeze key passes freezeDuration to a HeroAI target and starts its own
 * cooldown, and the setters clamp tuned values to their floors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossAttack : MonoBehaviour
{
    [Header("Attack Settings")]
    [SerializeField] private LayerMask targetLayer;
    [SerializeField] private Vector2 attackBoxSize = new Vector2(2.2f, 2.5f);
    [SerializeField] private int damage = 20;

    [Header("Debug")]
    [SerializeField] private bool drawAttackGizmo = true;
    [SerializeField] private Color attackGizmoColor = new Color(1f, 0.15f, 0.05f, 0.28f);

    [Header("Timing")]
    [SerializeField] private float attackDuration = 0.85f;
    [SerializeField] private float cooldownTime = 0.8f;

    [Header("References")]
    [SerializeField] private Transform attackPoint;
    [SerializeField] private BossAnimationController animationController;
    [SerializeField] private Health health;

    [Header("Input")]
    [SerializeField] private KeyCode attackKey = KeyCode.J;
    [SerializeField] private KeyCode freezeKey = KeyCode.K;

    [Header("Freeze Ability")]
    [SerializeField] private HeroAI freezeTarget;
    [SerializeField] private float freezeCooldown = 7f;
    [SerializeField] private float freezeDuration = 2.5f;
    [SerializeField] private bool freezeAbilityUnlocked = false;

    private bool isAttacking;
    private float cooldownTimer;
    private float freezeCooldownTimer;
    private Coroutine attackRoutine;

    /// <summary>
    /// Health components already hit in the current attack. The set is cleared at the start and end
    /// of each attack, so repeated animation events can't damage the same target twice in one
    /// swing.
    /// </summary>
    private readonly HashSet<Health> damagedTargets = new HashSet<Health>();

    public bool IsAttacking => isAttacking;
    public bool IsInWindup { get; private set; }
    public int Damage => damage;
    public Vector2 AttackBoxSize => attackBoxSize;
    public float AttackDuration => attackDuration;
    public float CooldownTime => cooldownTime;

    public bool IsCoolingDown => cooldownTimer > 0f;

    public float CooldownProgress
    {
        get
        {
            if (cooldownTime <= 0f)
            {
                return 1f;
            }

            // Fraction of the cooldown that has elapsed: a cooldownTime of 0.8 with 0.2 left gives
            // 1 - 0.25 = 0.75. The timer can end slightly below zero, which the clamp turns into
            // 1.
            return 1f - Mathf.Clamp01(cooldownTimer / cooldownTime);
        }
    }

    public bool FreezeAbilityUnlocked => freezeAbilityUnlocked;
    public bool IsFreezeCoolingDown => freezeCooldownTimer > 0f;
    public float FreezeCooldownRemaining => Mathf.Max(0f, freezeCooldownTimer);
    public event System.Action OnWindupStarted;

    private void Reset()
    {
        animationController = GetComponent<BossAnimationController>();
        health = GetComponent<Health>();
    }

    private void Awake()
    {
        if (animationController == null)
        {
            animationController = GetComponent<BossAnimationController>();
        }

        if (health == null)
        {
            health = GetComponent<Health>();
        }
    }

    private void Update()
    {
        if (cooldownTimer > 0f)
        {
            cooldownTimer -= Time.deltaTime;
        }

        if (freezeCooldownTimer > 0f)
        {
            freezeCooldownTimer -= Time.deltaTime;
        }

        if (Input.GetKeyDown(attackKey))
        {
            TryAttack();
        }

        if (Input.GetKeyDown(freezeKey))
        {
            TryFreeze();
        }
    }

    private void OnDisable()
    {
        // If the attack coroutine is halted before it finishes, EndAttack never runs.
        // ResetAttackState clears the flags EndAttack would have cleared, and it also zeroes both
        // cooldowns.
        ResetAttackState();
    }

    private void TryAttack()
    {
        // A new attack is refused while one is running, during cooldown, or when the boss is dead.
        // A missing Health does not block it.
        if (isAttacking)
        {
            return;
        }

        if (cooldownTimer > 0f)
        {
            return;
        }

        if (health != null && health.IsDead)
        {
            return;
        }

        attackRoutine = StartCoroutine(AttackRoutine());
    }

    private IEnumerator AttackRoutine()
    {
        BeginAttack();

        if (animationController != null)
        {
            animationController.PlayAttack();
        }

        // The attack lasts attackDuration whatever the clip's length. The damage event must fire
        // inside this window, or DealDamageFromAnimationEvent ignores it.
        yield return new WaitForSeconds(attackDuration);
        EndAttack();
    }

    private void BeginAttack()
    {
        isAttacking = true;
        IsInWindup = true;
        damagedTargets.Clear();
        GameAudioManager.Instance?.PlayBossAttackSound();

        Debug.Log("Босс начал атаку.");
        OnWindupStarted?.Invoke();
    }

    private void EndAttack()
    {
        isAttacking = false;
        IsInWindup = false;
        // The cooldown starts only when the attack ends, so with the defaults the full cycle is
        // 0.85 + 0.8 = 1.65 seconds.
        cooldownTimer = cooldownTime;
        animationController?.ResetPlaybackSpeed();
        attackRoutine = null;
        damagedTargets.Clear();

        Debug.Log("Босс закончил атаку.");
    }

    public void DealDamageFromAnimationEvent()
    {
        if (!isAttacking)
        {
            return;
        }

        if (health != null && health.IsDead)
        {
            return;
        }

        // This marks the hit frame: IsInWindup stays true from BeginAttack until this event or the
        // end of the attack.
        IsInWindup = false;
        DealDamage();
    }

    public void ResetAttackState()
    {
        if (attackRoutine != null)
        {
            StopCoroutine(attackRoutine);
            attackRoutine = null;
        }

        isAttacking = false;
        IsInWindup = false;
        cooldownTimer = 0f;
        freezeCooldownTimer = 0f;
        animationController?.ResetPlaybackSpeed();
        damagedTargets.Clear();
    }

    public void SetFreezeAbilityUnlocked(bool unlocked)
    {
        freezeAbilityUnlocked = unlocked;

        if (!freezeAbilityUnlocked)
        {
            // Locking the ability also clears its cooldown, so it is ready as soon as it is
            // unlocked again.
            freezeCooldownTimer = 0f;
        }
    }

    public void ResetFreezeState()
    {
        freezeCooldownTimer = 0f;
    }

    public void AddDamage(int amount)
    {
        // Goes through SetDamage so the result is floored at 0: a damage of 20 plus an amount of
        // -30 gives 0.
        SetDamage(damage + amount);
    }

    public void SetDamage(int value)
    {
        damage = Mathf.Max(0, value);
    }

    public void SetAttackBoxSize(Vector2 size)
    {
        attackBoxSize = new Vector2(
            Mathf.Max(0.01f, size.x),
            Mathf.Max(0.01f, size.y));
    }

    public void SetAttackDuration(float value)
    {
        attackDuration = Mathf.Max(0.01f, value);
    }

    public void SetCooldownTime(float value)
    {
        cooldownTime = Mathf.Max(0f, value);
        // Shortening the cooldown also shortens one that is running: 0.6 left with a new time of
        // 0.3 becomes 0.3.
        cooldownTimer = Mathf.Min(cooldownTimer, cooldownTime);
    }

    private void TryFreeze()
    {
        if (!freezeAbilityUnlocked)
        {
            return;
        }

        if (freezeCooldownTimer > 0f)
        {
            return;
        }

        // Freeze can't be used mid-attack. All these checks return silently, and the cooldown
        // starts only once Freeze is actually called.
        if (isAttacking)
        {
            return;
        }

        if (health != null && health.IsDead)
        {
            return;
        }

        if (freezeTarget == null)
        {
            return;
        }

        freezeTarget.Freeze(freezeDuration);
        freezeCooldownTimer = freezeCooldown;
    }

    private void DealDamage()
    {
        if (attackPoint == null)
        {
            Debug.LogWarning("У босса не назначен Attack Point.");
            return;
        }

        // The box is centred on attackPoint and rotated by its z angle, the same transform the
        // gizmo draws. Only colliders on targetLayer are returned.
        Collider2D[] hits = Physics2D.OverlapBoxAll(
            attackPoint.position,
            attackBoxSize,
            GetAttackAngle(),
            targetLayer
        );

        if (hits.Length == 0)
        {
            Debug.Log("Босс промахнулся.");
            return;
        }

        foreach (Collider2D hit in hits)
        {
            // Health is looked up on the collider or its parents, so several colliders of one
            // character resolve to the same Health, and the set below counts it once.
            Health targetHealth = hit.GetComponentInParent<Health>();

            if (targetHealth == null)
            {
                Debug.Log("Босс попал по объекту без компонента Health.");
                continue;
            }

            if (!damagedTargets.Add(targetHealth))
            {
                continue;
            }

            targetHealth.TakeDamage(damage);
            GameFeelManager.Instance?.PlayHitFeedback();
            // Returns after the first new target, so each call damages at most one Health. A later
            // event in the same attack can reach the next one.
            return;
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
        // When the boss is selected, the fill alpha is raised to at least 0.35, so the default
        // 0.28 becomes 0.35.
        fillColor.a = selected ? Mathf.Max(fillColor.a, 0.35f) : fillColor.a;
        Gizmos.color = fillColor;
        Gizmos.DrawCube(Vector3.zero, attackBoxSize);

        Color wireColor = attackGizmoColor;
        wireColor.a = 1f;
        Gizmos.color = wireColor;
        Gizmos.DrawWireCube(Vector3.zero, attackBoxSize);

        // Gizmos state is shared by all drawing code, so the previous matrix and color are put
        // back.
        Gizmos.matrix = previousMatrix;
        Gizmos.color = previousColor;
    }

    private float GetAttackAngle()
    {
        if (attackPoint == null)
        {
            return 0f;
        }

        return attackPoint.eulerAngles.z;
    }
}
