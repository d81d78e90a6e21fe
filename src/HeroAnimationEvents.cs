using UnityEngine;

/// <summary>
/// Animation Event bridge for the hero animator.
/// Put this script on the components that have an Animator (for example Visuals)
/// or drag its methods into clips directly.
///
/// Required clip event names:
/// - HeroAttackHit: damage frame of any attack
/// - HeroAttackFinished: final frame of any attack
/// - HeroRollFinished: final frame of roll
/// </summary>
public class HeroAnimationEvents : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HeroAttack heroAttack;
    [SerializeField] private HeroDash heroDash;

    /// <summary>
    /// Editor-only hook: fills the references when the component is added or reset, searching this
    /// object and its parents.
    /// </summary>
    private void Reset()
    {
        heroAttack = GetComponentInParent<HeroAttack>();
        heroDash = GetComponentInParent<HeroDash>();
    }

    /// <summary>
    /// Covers instances added at runtime or never reset in the editor; assigned inspector
    /// references are kept.
    /// </summary>
    private void Awake()
    {
        if (heroAttack == null)
        {
            heroAttack = GetComponentInParent<HeroAttack>();
        }

        if (heroDash == null)
        {
            heroDash = GetComponentInParent<HeroDash>();
        }
    }

    public void HeroAttackHit()
    {
        if (heroAttack != null)
        {
            heroAttack.AnimationHit();
        }
    }

    public void HeroAttackFinished()
    {
        if (heroAttack != null)
        {
            heroAttack.AnimationFinished();
        }
    }

    /// <summary>
    /// Only unlocks the animator driver; dash movement and collision are restored by HeroDash's own
    /// routine, not by this event.
    /// </summary>
    public void HeroRollFinished()
    {
        if (heroDash != null)
        {
            heroDash.AnimationFinished();
        }
    }
}
