/*
 * Keeps the hero Animator in step with gameplay through three flags: dead, frozen and locked by
 * action. Attack, roll and heal requests set the lock before firing their trigger, and the calling
 * script later clears it with UnlockAction, which is refused while dead or frozen. Death stays in
 * force until ResetForNewRound, the only call that clears it. While no flag is set, Update feeds
 * the Speed parameter from the body's horizontal velocity; otherwise Speed keeps its last written
 * value.
 */
using UnityEngine;

/// <summary>
/// Updates hero Animator parameters from gameplay scripts.
///
/// Animator parameters expected:
/// - Speed: float
/// - Attack1: trigger
/// - Attack2: trigger
/// - AttackCombo: trigger
/// - Roll: trigger
/// - Death: trigger
/// - Heal: trigger
/// - Frozen: bool
/// </summary>
public class HeroAnimatorDriver : MonoBehaviour
{
    /// <summary>
    /// Parameter names are hashed once for the class, so each Set or Reset call skips a string
    /// lookup.
    /// </summary>
    private static readonly int SpeedHash = Animator.StringToHash("Speed");
    private static readonly int Attack1Hash = Animator.StringToHash("Attack1");
    private static readonly int Attack2Hash = Animator.StringToHash("Attack2");
    private static readonly int AttackComboHash = Animator.StringToHash("AttackCombo");
    private static readonly int RollHash = Animator.StringToHash("Roll");
    private static readonly int DeathHash = Animator.StringToHash("Death");
    private static readonly int HealHash = Animator.StringToHash("Heal");
    private static readonly int FrozenHash = Animator.StringToHash("Frozen");

    [Header("References")]
    [SerializeField] private Animator animator;
    [SerializeField] private Rigidbody2D rb;

    private bool isLockedByAction;
    private bool isDead;
    private bool isFrozen;

    public bool IsDead => isDead;
    public bool IsFrozen => isFrozen;
    public bool IsLockedByAction => isLockedByAction;

    private void Awake()
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
    }

    private void Update()
    {
        if (animator == null)
        {
            return;
        }

        // While locked, Speed is no longer written, so attacks and rolls keep whatever speed was
        // set last; heal, freeze and death write 0 themselves.
        if (isDead || isFrozen || isLockedByAction)
        {
            return;
        }

        float speed = 0f;

        if (!isLockedByAction && rb != null)
        {
            // Absolute value, so moving left at -4 units/s and right at 4 both give Speed 4 and
            // direction does not affect the parameter.
            speed = Mathf.Abs(rb.linearVelocity.x);
        }

        animator.SetFloat(SpeedHash, speed);
    }

    /// <summary>
    /// Returns 0/1/2 for the current attack, or -1 when the attack could not start.
    /// </summary>
    public int PlayRandomAttack()
    {
        if (animator == null)
        {
            return -1;
        }

        if (isDead || isFrozen || isLockedByAction)
        {
            return -1;
        }

        // The lock is taken before the trigger, so a second request in the same frame is refused.
        isLockedByAction = true;

        // The int overload excludes the upper bound, so indices 0, 1 and 2 are equally likely and
        // the switch covers every result.
        int attackIndex = Random.Range(0, 3);

        switch (attackIndex)
        {
            case 0:
                animator.SetTrigger(Attack1Hash);
                break;
            case 1:
                animator.SetTrigger(Attack2Hash);
                break;
            case 2:
                animator.SetTrigger(AttackComboHash);
                break;
        }

        return attackIndex;
    }

    public void PlayRoll()
    {
        if (animator == null)
        {
            return;
        }

        if (isDead || isFrozen || isLockedByAction)
        {
            return;
        }

        isLockedByAction = true;
        animator.SetTrigger(RollHash);
    }

    public void PlayHeal()
    {
        if (animator == null)
        {
            return;
        }

        // Unlike attack and roll, heal does not check the action lock, so it can start over a
        // running attack or roll and take the lock for itself.
        if (isDead || isFrozen)
        {
            return;
        }

        isLockedByAction = true;
        animator.ResetTrigger(HealHash);
        animator.SetTrigger(HealHash);
        animator.SetFloat(SpeedHash, 0f);
    }

    public void SetFrozen(bool frozen)
    {
        if (animator == null)
        {
            return;
        }

        if (isDead)
        {
            return;
        }

        isFrozen = frozen;
        // Freezing also holds the lock, so checks on IsLockedByAction, such as
        // HeroAttack.CanAttack, fail while frozen.
        isLockedByAction = frozen;

        animator.SetBool(FrozenHash, frozen);
        animator.SetFloat(SpeedHash, 0f);

        if (!frozen)
        {
            // isFrozen is already false here, so UnlockAction passes its guard and the lock is
            // released.
            UnlockAction();
        }
    }

    public void PlayDeath()
    {
        if (animator == null)
        {
            return;
        }

        isDead = true;
        // Frozen is cleared, and isDead alone keeps UnlockAction refused until a new round; the
        // Heal trigger is dropped so a pending drink is not left queued.
        isFrozen = false;
        isLockedByAction = true;

        animator.SetBool(FrozenHash, false);
        animator.ResetTrigger(HealHash);
        animator.SetFloat(SpeedHash, 0f);
        animator.SetTrigger(DeathHash);
    }

    public void ResetForNewRound()
    {
        // Flags are cleared even without an Animator, so gameplay checks work again next round.
        isDead = false;
        isFrozen = false;
        isLockedByAction = false;

        if (animator == null)
        {
            return;
        }

        animator.ResetTrigger(Attack1Hash);
        animator.ResetTrigger(Attack2Hash);
        animator.ResetTrigger(AttackComboHash);
        animator.ResetTrigger(RollHash);
        animator.ResetTrigger(DeathHash);
        animator.ResetTrigger(HealHash);

        animator.SetBool(FrozenHash, false);
        animator.SetFloat(SpeedHash, 0f);
        // Rebind returns the Animator to its default state and Update(0) evaluates it at once, so
        // the round starts from the default pose in the same frame.
        animator.Rebind();
        animator.Update(0f);
    }

    public void UnlockAction()
    {
        // Late Animation Events or coroutine ends cannot release the lock while dead or frozen.
        if (isDead || isFrozen)
        {
            return;
        }

        isLockedByAction = false;
    }
}
