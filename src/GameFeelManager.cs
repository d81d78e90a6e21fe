using System.Collections;
using UnityEngine;

/// <summary>
/// Hit feedback: a short camera shake that always ends with the camera back where it was.
/// </summary>
public class GameFeelManager : MonoBehaviour
{
    public static GameFeelManager Instance { get; private set; }

    [Header("Camera Shake")]
    [SerializeField] private Camera shakeCamera;
    [SerializeField] private float shakeDuration = 0.12f;
    [SerializeField] private float shakeStrength = 0.15f;

    private Coroutine shakeRoutine;
    private Vector3 restPosition;

    private void Awake()
    {
        Instance = this;

        if (shakeCamera == null)
        {
            shakeCamera = Camera.main;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void PlayHitFeedback()
    {
        if (shakeCamera == null)
        {
            return;
        }

        if (shakeRoutine != null)
        {
            // A hit during a shake restarts it from the rest position, never from a shaken one.
            StopCoroutine(shakeRoutine);
            shakeCamera.transform.position = restPosition;
        }

        restPosition = shakeCamera.transform.position;
        shakeRoutine = StartCoroutine(ShakeRoutine());
    }

    private IEnumerator ShakeRoutine()
    {
        float timer = 0f;

        while (timer < shakeDuration)
        {
            Vector3 offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * shakeStrength;
            shakeCamera.transform.position = restPosition + offset;

            timer += Time.deltaTime;
            yield return null;
        }

        shakeCamera.transform.position = restPosition;
        shakeRoutine = null;
    }
}
