/*
 * Moves the hero in a short roll, either straight back from a target by driving velocity for a
 * fixed time, or to a point past the target by interpolating the body position. Both routines stop
 * and lock HeroMovement's movement and facing, ask the animator driver for the roll, and end
 * through FinishDash, which undoes those locks. The behind-target roll can also switch off
 * collision between the hero and boss colliders for its length. isDashing refuses a second roll
 * until the first ends.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Hero roll/dash.
///
/// Used when boss special hits: hero immediately does a physical dash back
/// away from boss, without waiting for 1 second.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class HeroDash : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HeroMovement movement;
    [SerializeField] private HeroAnimatorDriver animatorDriver;

    [Header("Dash Settings")]
    [SerializeField] private float dashSpeed = 18f;
    [SerializeField] private float dashDuration = 0.12f;

    [Header("Dash Collision")]
    [SerializeField] private Collider2D heroCollider;
    [SerializeField] private Collider2D bossCollider;
    [SerializeField] private bool ignoreBossCollisionDuringDash = true;

    private Rigidbody2D rb;

    /// <summary>
    /// Set at the start of each routine and cleared only in FinishDash or OnDisable.
    /// </summary>
    private bool isDashing;

    public bool IsDashing => isDashing;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();

        if (movement == null)
        {
            movement = GetComponent<HeroMovement>();
        }

        if (animatorDriver == null)
        {
            animatorDriver = GetComponent<HeroAnimatorDriver>();
        }
    }

    private void OnDisable()
    {
        // Coroutines stop with the object and never reach FinishDash, so its clean-up is repeated
        // here.
        SetBossCollisionIgnored(false);

        if (movement != null)
        {
            movement.SetMovementLocked(false);
            movement.SetFacingLocked(false);
        }

        if (animatorDriver != null)
        {
            animatorDriver.UnlockAction();
        }

        isDashing = false;
    }

    public void DashAwayFrom(Transform target)
    {
        if (isDashing)
        {
            return;
        }

        if (target == null)
        {
            return;
        }

        // Positive when the hero is right of the target, so the roll goes away from it; Mathf.Sign
        // returns 1 at equal x.
        float dashDirection = Mathf.Sign(transform.position.x - target.position.x);
        // The hero keeps facing the target while rolling back; facing is locked so input during
        // the roll cannot turn it.
        int facingDirection = target.position.x > transform.position.x ? 1 : -1;

        StartCoroutine(DashRoutine(dashDirection, facingDirection));
    }

    public void DashBehindTarget(Transform target, float behindDistance)
    {
        if (isDashing)
        {
            return;
        }

        if (target == null)
        {
            return;
        }

        float bossSide = Mathf.Sign(target.position.x - transform.position.x);
        // The landing point is the target's x plus the distance on the far side from the hero:
        // hero at 0, boss at 3, distance 2 gives x 5; y stays at the hero's.
        Vector2 targetPosition = new Vector2(target.position.x + bossSide * behindDistance, rb.position.y);
        // In that example 3 is not greater than 5, so facing is -1, looking back at the boss.
        int facingDirection = target.position.x > targetPosition.x ? 1 : -1;

        StartCoroutine(DashToPositionRoutine(targetPosition, facingDirection));
    }

    /// <summary>
    /// Called by the roll clip's end event; it releases only the driver lock, while the movement
    /// locks and isDashing wait for the routine.
    /// </summary>
    public void AnimationFinished()
    {
        if (animatorDriver != null)
        {
            animatorDriver.UnlockAction();
        }
    }

    private IEnumerator DashRoutine(float dashDirection, int facingDirection)
    {
        isDashing = true;
        Debug.Log("Герой делает перекат назад.");

        if (movement != null)
        {
            movement.Stop();
            movement.FaceDirection(facingDirection);
            movement.SetFacingLocked(true);
            movement.SetMovementLocked(true);
        }

        if (animatorDriver != null)
        {
            // The driver may refuse if already locked or dead, in which case the body still moves
            // without the roll trigger.
            animatorDriver.PlayRoll();
        }

        float timer = dashDuration;

        while (timer > 0f)
        {
            // Set every frame because HeroMovement skips its velocity write while locked; vertical
            // velocity is kept. At 18 units/s for 0.12 s the hero covers roughly 2.2 units.
            rb.linearVelocity = new Vector2(dashDirection * dashSpeed, rb.linearVelocity.y);

            timer -= Time.deltaTime;
            yield return null;
        }

        FinishDash();
        Debug.Log("Герой закончил физический рывок назад.");
    }

    private IEnumerator DashToPositionRoutine(Vector2 targetPosition, int facingDirection)
    {
        isDashing = true;
        // The hero must pass through the boss, so the two colliders stop colliding for the length
        // of this roll.
        SetBossCollisionIgnored(true);
        Debug.Log("Герой делает перекат за спину босса.");

        if (movement != null)
        {
            movement.Stop();
            movement.FaceDirection(facingDirection);
            movement.SetFacingLocked(true);
            movement.SetMovementLocked(true);
        }

        if (animatorDriver != null)
        {
            animatorDriver.PlayRoll();
        }

        Vector2 startPosition = rb.position;
        float timer = 0f;

        while (timer < dashDuration)
        {
            float dashProgress = timer / dashDuration;
            // Progress runs from 0 up to below 1 in fixed steps: with a 0.02 s step and 0.12 s
            // duration the values are 0, 1/6 up to 5/6, so the MovePosition after the loop places
            // the body exactly on the target.
            rb.MovePosition(Vector2.Lerp(startPosition, targetPosition, dashProgress));

            timer += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        rb.MovePosition(targetPosition);

        FinishDash();
        Debug.Log("Герой оказался за спиной босса.");
    }

    private void FinishDash()
    {
        if (rb != null)
        {
            // Horizontal velocity is zeroed so the dash speed does not carry on once movement is
            // unlocked.
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
        }

        if (movement != null)
        {
            movement.SetMovementLocked(false);
            movement.SetFacingLocked(false);
        }

        if (animatorDriver != null)
        {
            animatorDriver.UnlockAction();
        }

        SetBossCollisionIgnored(false);
        isDashing = false;
    }

    private void SetBossCollisionIgnored(bool ignored)
    {
        // With the option off or either collider unassigned, collision is left untouched.
        if (!ignoreBossCollisionDuringDash)
        {
            return;
        }

        if (heroCollider == null)
        {
            return;
        }

        if (bossCollider == null)
        {
            return;
        }

        Physics2D.IgnoreCollision(heroCollider, bossCollider, ignored);
    }
}
