/*
 * Drives the boss Animator from gameplay calls: move speed each frame, an attack trigger played at
 * a scaled animator speed, a death pose, and a reset for a new round. A cached isDead flag is set
 * when Health raises OnDied. That flag blocks later move and attack updates until ResetForNewRound
 * clears it. The animator speed read in Awake is the baseline that every speed reset returns to.
 */
using UnityEngine;

public class BossAnimationController : MonoBehaviour
{
    private static readonly int MoveSpeedHash = Animator.StringToHash("MoveSpeed");
    private static readonly int AttackHash = Animator.StringToHash("Attack");
    private static readonly int DeadHash = Animator.StringToHash("Dead");
    private static readonly int IdleStateHash = Animator.StringToHash("Boss_Idle");

    [SerializeField] private Animator animator;
    [SerializeField] private Health health;
    [SerializeField, Min(0.1f)] private float attackAnimationSpeedMultiplier = 1f;

    /// <summary>
    /// Baseline captured in Awake. PlayAttack scales it and ResetPlaybackSpeed restores it, so it
    /// must be read before any attack changes animator.speed.
    /// </summary>
    private float defaultAnimatorSpeed = 1f;
    private bool isDead;

    public bool IsDead => isDead;

    private void Reset()
    {
        animator = GetComponent<Animator>();
        health = GetComponent<Health>();
    }

    private void Awake()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (health == null)
        {
            health = GetComponent<Health>();
        }

        if (animator != null)
        {
            defaultAnimatorSpeed = animator.speed;
        }
    }

    private void OnEnable()
    {
        if (health == null)
        {
            return;
        }

        health.OnDied += HandleDied;
    }

    private void OnDisable()
    {
        if (health == null)
        {
            return;
        }

        health.OnDied -= HandleDied;
    }

    public void SetMoveSpeed(float moveSpeed)
    {
        if (isDead || animator == null)
        {
            return;
        }

        animator.SetFloat(MoveSpeedHash, Mathf.Abs(moveSpeed));
    }

    public void SetAttackAnimationSpeedMultiplier(float multiplier)
    {
        attackAnimationSpeedMultiplier = Mathf.Max(0.1f, multiplier);
    }

    public void PlayAttack()
    {
        if (isDead || animator == null)
        {
            return;
        }

        // This scales the whole Animator, not just the attack clip: a baseline of 1 and a
        // multiplier of 1.5 give speed 1.5 until ResetPlaybackSpeed runs.
        animator.speed = defaultAnimatorSpeed * attackAnimationSpeedMultiplier;
        animator.SetTrigger(AttackHash);
    }

    public void ResetPlaybackSpeed()
    {
        if (animator == null)
        {
            return;
        }

        animator.speed = defaultAnimatorSpeed;
    }

    public void ResetForNewRound()
    {
        isDead = false;

        if (animator == null)
        {
            return;
        }

        ResetPlaybackSpeed();
        animator.ResetTrigger(AttackHash);
        animator.SetFloat(MoveSpeedHash, 0f);
        animator.SetBool(DeadHash, false);
        // Rebind returns the Animator to its default state and Update(0) evaluates it right away,
        // so the reset pose shows without waiting a frame.
        animator.Rebind();
        animator.Update(0f);
    }

    public void EnterDeathIdle()
    {
        isDead = true;
        ResetPlaybackSpeed();

        if (animator == null)
        {
            return;
        }

        animator.ResetTrigger(AttackHash);
        animator.SetFloat(MoveSpeedHash, 0f);
        animator.SetBool(DeadHash, false);
        // On death the Dead bool is cleared and the animator cross-fades into the idle state over
        // 0.02 seconds, on layer 0 from the state's start, and is then evaluated at once.
        animator.CrossFade(IdleStateHash, 0.02f, 0, 0f);
        animator.Update(0f);
    }

    private void HandleDied()
    {
        EnterDeathIdle();
    }
}
