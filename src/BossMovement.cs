/*
 * Moves the boss horizontally from the Horizontal input axis. Update reads input, checks for
 * ground, flips the sprite and feeds the animator. FixedUpdate then applies the stored moveInput
 * to the Rigidbody2D, so the two loops share that one field. Input is forced to zero while the
 * boss is dead or attacking.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class BossMovement : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 2f;

    [Header("Ground Check")]
    [SerializeField] private Transform groundCheckPoint;
    [SerializeField] private float groundCheckRadius = 0.15f;
    [SerializeField] private LayerMask groundLayer;

    [Header("References")]
    [SerializeField] private BossAttack bossAttack;
    [SerializeField] private BossAnimationController animationController;
    [SerializeField] private Health health;

    private Rigidbody2D rb;
    private float moveInput;
    private int facingDirection = 1;

    public int FacingDirection => facingDirection;
    public bool IsGrounded { get; private set; }
    public float MoveSpeed => moveSpeed;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();

        if (health == null)
        {
            health = GetComponent<Health>();
        }

        if (animationController == null)
        {
            animationController = GetComponent<BossAnimationController>();
        }
    }

    private void Update()
    {
        ReadInput();
        CheckGround();
        FlipByMovement();
        UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        if (animationController == null)
        {
            return;
        }

        // moveInput comes from GetAxisRaw, so the absolute value sent lies in 0..1 whichever way
        // the boss moves.
        animationController.SetMoveSpeed(Mathf.Abs(moveInput));
    }

    private void FixedUpdate()
    {
        Move();
    }

    private void ReadInput()
    {
        if (health != null && health.IsDead)
        {
            moveInput = 0f;
            return;
        }

        if (bossAttack != null && bossAttack.IsAttacking)
        {
            moveInput = 0f;
            return;
        }

        moveInput = Input.GetAxisRaw("Horizontal");
    }

    private void CheckGround()
    {
        if (groundCheckPoint == null)
        {
            IsGrounded = false;
            return;
        }

        IsGrounded = Physics2D.OverlapCircle(
            groundCheckPoint.position,
            groundCheckRadius,
            groundLayer
        );
    }

    private void Move()
    {
        // Only the x velocity is set. The y velocity is kept, so gravity and other vertical forces
        // still act.
        rb.linearVelocity = new Vector2(moveInput * moveSpeed, rb.linearVelocity.y);
    }

    public void AddMoveSpeed(float amount)
    {
        SetMoveSpeed(moveSpeed + amount);
    }

    public void SetMoveSpeed(float value)
    {
        moveSpeed = Mathf.Max(0f, value);
    }

    /// <summary>
    /// Clears movement at once, but the next Update reads input again unless the boss is dead or
    /// attacking.
    /// </summary>
    public void Stop()
    {
        moveInput = 0f;

        if (rb != null)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
        }
    }

    private void FlipByMovement()
    {
        if (moveInput == 0f)
        {
            return;
        }

        facingDirection = moveInput > 0 ? 1 : -1;

        // Scale x keeps its size and takes the sign of the direction: 1.5 with input -1 becomes
        // -1.5. With no input the last facing is kept.
        transform.localScale = new Vector3(
            Mathf.Abs(transform.localScale.x) * facingDirection,
            transform.localScale.y,
            transform.localScale.z
        );
    }

    private void OnDrawGizmosSelected()
    {
        if (groundCheckPoint == null)
        {
            return;
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(groundCheckPoint.position, groundCheckRadius);
    }
}
