/*
 * Forwards an animation event raised on this object to the BossAttack on it or a parent, and does
 * nothing if none is found.
 */
using UnityEngine;

public class BossAnimationEventRelay : MonoBehaviour
{
    [SerializeField] private BossAttack bossAttack;

    private void Reset()
    {
        bossAttack = GetComponentInParent<BossAttack>();
    }

    private void Awake()
    {
        if (bossAttack == null)
        {
            bossAttack = GetComponentInParent<BossAttack>();
        }
    }

    public void DealDamageFromAnimationEvent()
    {
        if (bossAttack != null)
        {
            bossAttack.DealDamageFromAnimationEvent();
        }
    }
}
