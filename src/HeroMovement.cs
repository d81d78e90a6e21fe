/*
 * Drives the hero body horizontally: Move stores a clamped direction, FixedUpdate turns it into
 * horizontal velocity, and Update refreshes the ground check and flips the scale to face the move
 * direction. Movement and facing locks let other scripts, such as the roll, take over velocity and
 * facing.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class HeroMovement : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 6f;

    [Header("Ground Check")]
    [SerializeField] private Transform groundCheckPoint;
    [SerializeField] private float groundCheckRadius = 0.15f;
    [SerializeField] private LayerMask groundLayer;

    private Rigidbody2D rb;

    private float moveDirection;
    private float baseMoveSpeed;
    /// <summary>
    /// Starts facing left, but the scale is changed only on the first FaceDirection call.
    /// </summary>
    private int facingDirection = -1;
    private bool isFacingLocked;
    private bool isMovementLocked;

    public int FacingDirection => facingDirection;

    public bool IsGrounded { get; private set; }

    public float MoveSpeed => moveSpeed;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        baseMoveSpeed = moveSpeed;
    }

    private void Update()
    {
        CheckGround();
        FlipByDirection();
    }

    private void FixedUpdate()
    {
        if (isMovementLocked)
        {
            return;
        }

        // Vertical velocity is kept so gravity is untouched; direction 0.5 at speed 6 gives 3
        // units/s.
        rb.linearVelocity = new Vector2(moveDirection * moveSpeed, rb.linearVelocity.y);
    }

    public void SetMoveSpeedMultiplier(float multiplier)
    {
        // Negative multipliers give 0; base 6 with 0.65 becomes 3.9.
        moveSpeed = Mathf.Max(0f, baseMoveSpeed * Mathf.Max(0f, multiplier));
    }

    public void ResetGameplayModifiers()
    {
        moveSpeed = baseMoveSpeed;
    }

    public void Move(float direction)
    {
        moveDirection = Mathf.Clamp(direction, -1f, 1f);
    }

    public void Stop()
    {
        moveDirection = 0f;

        if (rb != null)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
        }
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

    private void FlipByDirection()
    {
        if (isFacingLocked)
        {
            return;
        }

        // Near-zero input keeps the last facing, so stopping does not snap the hero round.
        if (Mathf.Abs(moveDirection) < 0.01f)
        {
            return;
        }

        FaceDirection(moveDirection > 0f ? 1 : -1);
    }

    public void FaceDirection(int direction)
    {
        if (direction == 0)
        {
            return;
        }

        facingDirection = direction > 0 ? 1 : -1;
        // Only the sign of the x scale changes; its size is kept, so any inspector scale is
        // preserved.
        transform.localScale = new Vector3(
            Mathf.Abs(transform.localScale.x) * facingDirection,
            transform.localScale.y,
            transform.localScale.z
        );
    }

    public void SetFacingLocked(bool locked)
    {
        isFacingLocked = locked;
    }

    public void SetMovementLocked(bool locked)
    {
        isMovementLocked = locked;

        if (locked)
        {
            // Locking also stops, so no leftover input velocity remains while another script
            // controls the body.
            Stop();
        }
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
