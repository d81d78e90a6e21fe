/*
 * Plays a scripted cutscene from a CutsceneTimeline asset as one coroutine started from Start. It
 * fades in on a first camera marker, moves along a camera path (or straight) to a second marker,
 * fades to black, places the boss, cuts to a dialogue marker and fades back in. It then plays each
 * dialogue line through the dialogue UI, fades out and may load the next scene. Awake fills
 * unassigned references by searching the scene before Start needs them. Update records advance
 * presses in a flag, which the dialogue UI reads through a consuming callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CutsceneDirector : MonoBehaviour
{
    [Header("Timeline")]
    [SerializeField] private CutsceneTimeline timeline;

    [Header("Audio")]
    [SerializeField] private GameAudioManager audioManager;
    [SerializeField] private bool playIntroMusicOnStart = true;

    [Header("Scene References")]
    [SerializeField] private Camera sceneCamera;
    [SerializeField] private CutsceneCameraMarker[] cameraMarkers;
    [SerializeField] private CutsceneCameraPath[] cameraPaths;
    [SerializeField] private Transform bossCharacter;
    [SerializeField] private Transform bossDialoguePosition;
    [SerializeField] private CutsceneDialogueUI dialogueUI;
    [SerializeField] private CanvasGroup fadeOverlay;

    /// <summary>
    /// Set by Update on Space, Return or left click, and reset when read by ConsumeAdvanceRequest,
    /// so each press advances dialogue at most once.
    /// </summary>
    private bool advanceRequested;

    private void Awake()
    {
        if (sceneCamera == null)
        {
            sceneCamera = Camera.main;
        }

        if (audioManager == null)
        {
            // Prefers the singleton instance and falls back to a scene search; if both fail it
            // stays null, which the null-conditional call in Start tolerates.
            audioManager = GameAudioManager.Instance != null
                ? GameAudioManager.Instance
                : FindAnyObjectByType<GameAudioManager>();
        }

        // An empty inspector array counts as unassigned; the search includes inactive objects, so
        // disabled markers can still be found by id.
        if (cameraMarkers == null || cameraMarkers.Length == 0)
        {
            cameraMarkers = FindObjectsByType<CutsceneCameraMarker>(FindObjectsInactive.Include);
        }

        if (cameraPaths == null || cameraPaths.Length == 0)
        {
            cameraPaths = FindObjectsByType<CutsceneCameraPath>(FindObjectsInactive.Include);
        }
    }

    /// <summary>
    /// Returning IEnumerator makes Unity run Start as a coroutine that lasts the whole cutscene;
    /// without a timeline nothing plays, not even music.
    /// </summary>
    private IEnumerator Start()
    {
        if (timeline == null)
        {
            Debug.LogError("CutsceneDirector: timeline is not assigned.");
            yield break;
        }

        if (playIntroMusicOnStart)
        {
            audioManager?.PlayIntroLocationMusic();
        }

        yield return PlayCutscene();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0))
        {
            advanceRequested = true;
        }
    }

    private IEnumerator PlayCutscene()
    {
        dialogueUI?.HideInstant();
        // Starting fully black hides the first camera placement.
        SetFade(1f);

        MoveCameraToMarker(timeline.firstCameraMarkerId, true);
        yield return FadeTo(0f, timeline.startFadeInDuration);

        yield return new WaitForSeconds(timeline.firstHoldDuration);

        yield return MoveCameraBetweenMarkers(
            timeline.firstCameraMarkerId,
            timeline.secondCameraMarkerId,
            timeline.cameraMoveDuration);

        yield return new WaitForSeconds(timeline.secondHoldDuration);
        yield return FadeTo(1f, timeline.darkFadeDuration);

        // The boss is moved while the screen is black, so the jump is not seen.
        if (bossCharacter != null && bossDialoguePosition != null)
        {
            bossCharacter.position = bossDialoguePosition.position;
        }

        MoveCameraToMarker(timeline.dialogueCameraMarkerId, true);
        yield return new WaitForSeconds(timeline.darkHoldDuration);
        yield return FadeTo(0f, timeline.dialogueFadeInDuration);

        // Drops any press made during the intro, then waits one frame before the first line
        // starts.
        ClearAdvanceRequest();
        yield return null;

        foreach (CutsceneDialogueLine line in timeline.dialogueLines)
        {
            // Cleared before every line, so a press left unconsumed when the previous line ended
            // does not carry into this one.
            ClearAdvanceRequest();
            // Each line's coroutine runs to completion before the next; it receives the timeline's
            // per-character default and the consuming callback for advance input.
            yield return dialogueUI.PlayLine(
                line,
                timeline.defaultSecondsPerCharacter,
                ConsumeAdvanceRequest);
        }

        yield return FadeTo(1f, timeline.endFadeDuration);

        // A load needs both the flag and a non-blank scene name; otherwise the cutscene ends on
        // the black overlay.
        if (timeline.loadNextSceneOnEnd && !string.IsNullOrWhiteSpace(timeline.nextSceneName))
        {
            SceneManager.LoadScene(timeline.nextSceneName);
        }
    }

    /// <summary>
    /// Eases the camera from its current position and size to the marker's. With duration 2 and
    /// timer 1, timer/duration is 0.5 and SmoothStep gives 0.5, so the camera is halfway;
    /// SmoothStep slows the start and end.
    /// </summary>
    private IEnumerator MoveCameraToMarker(string markerId, float duration)
    {
        CutsceneCameraMarker marker = FindMarker(markerId);

        if (marker == null || sceneCamera == null)
        {
            yield break;
        }

        // Start values are captured once, so every frame interpolates from the original position
        // instead of compounding.
        Vector3 startPosition = sceneCamera.transform.position;
        Vector3 endPosition = GetCameraPosition(marker);
        float startSize = sceneCamera.orthographicSize;
        float endSize = marker.OrthographicSize;

        // A zero or negative duration would divide by zero below, so it snaps through the instant
        // overload.
        if (duration <= 0f)
        {
            MoveCameraToMarker(markerId, true);
            yield break;
        }

        float timer = 0f;

        while (timer < duration)
        {
            float t = Mathf.SmoothStep(0f, 1f, timer / duration);
            sceneCamera.transform.position = Vector3.Lerp(startPosition, endPosition, t);
            sceneCamera.orthographicSize = Mathf.Lerp(startSize, endSize, t);

            timer += Time.deltaTime;
            yield return null;
        }

        // The last loop frame usually stops short of t = 1, so exact end values are set here.
        sceneCamera.transform.position = endPosition;
        sceneCamera.orthographicSize = endSize;
    }

    /// <summary>
    /// Follows the path registered for this marker pair, sampling it with eased t while the
    /// orthographic size lerps to the end marker's. If no valid path, end marker or camera exists,
    /// it falls back to a straight move to the target marker.
    /// </summary>
    private IEnumerator MoveCameraBetweenMarkers(string fromMarkerId, string toMarkerId, float duration)
    {
        CutsceneCameraPath path = FindPath(fromMarkerId, toMarkerId);

        if (path == null || !path.IsValid)
        {
            yield return MoveCameraToMarker(toMarkerId, duration);
            yield break;
        }

        CutsceneCameraMarker endMarker = FindMarker(toMarkerId);

        if (sceneCamera == null || endMarker == null)
        {
            yield return MoveCameraToMarker(toMarkerId, duration);
            yield break;
        }

        float startSize = sceneCamera.orthographicSize;
        float endSize = endMarker.OrthographicSize;

        if (duration <= 0f)
        {
            Vector3 finalPosition = path.EvaluatePosition(1f);
            // Only x and y come from the path; the camera keeps its own depth.
            finalPosition.z = sceneCamera.transform.position.z;
            sceneCamera.transform.position = finalPosition;
            sceneCamera.orthographicSize = endSize;
            yield break;
        }

        float timer = 0f;

        while (timer < duration)
        {
            float t = Mathf.SmoothStep(0f, 1f, timer / duration);
            Vector3 nextPosition = path.EvaluatePosition(t);
            nextPosition.z = sceneCamera.transform.position.z;

            sceneCamera.transform.position = nextPosition;
            sceneCamera.orthographicSize = Mathf.Lerp(startSize, endSize, t);

            timer += Time.deltaTime;
            yield return null;
        }

        // Finishes exactly at the path's end point, which matches the marker position only if the
        // path ends there.
        Vector3 endPosition = path.EvaluatePosition(1f);
        endPosition.z = sceneCamera.transform.position.z;
        sceneCamera.transform.position = endPosition;
        sceneCamera.orthographicSize = endSize;
    }

    /// <summary>
    /// Snaps position and size to the marker at once; does nothing if the marker or camera is
    /// missing.
    /// </summary>
    private void MoveCameraToMarker(string markerId, bool instant)
    {
        CutsceneCameraMarker marker = FindMarker(markerId);

        if (marker == null || sceneCamera == null)
        {
            return;
        }

        sceneCamera.transform.position = GetCameraPosition(marker);
        sceneCamera.orthographicSize = marker.OrthographicSize;
    }

    /// <summary>
    /// Takes the marker's x and y but keeps the camera's current z, so moving to a marker never
    /// changes camera depth.
    /// </summary>
    private Vector3 GetCameraPosition(CutsceneCameraMarker marker)
    {
        Vector3 position = marker.transform.position;
        position.z = sceneCamera.transform.position.z;
        return position;
    }

    /// <summary>
    /// The first non-null marker with an exactly equal id wins; later duplicates are ignored. No
    /// match logs a warning and returns null.
    /// </summary>
    private CutsceneCameraMarker FindMarker(string markerId)
    {
        foreach (CutsceneCameraMarker marker in cameraMarkers)
        {
            if (marker != null && marker.MarkerId == markerId)
            {
                return marker;
            }
        }

        Debug.LogWarning($"CutsceneDirector: camera marker '{markerId}' not found.");
        return null;
    }

    /// <summary>
    /// Unlike FindMarker this logs nothing, because a missing path has a straight-move fallback.
    /// </summary>
    private CutsceneCameraPath FindPath(string fromMarkerId, string toMarkerId)
    {
        foreach (CutsceneCameraPath path in cameraPaths)
        {
            if (path != null && path.Matches(fromMarkerId, toMarkerId))
            {
                return path;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear fade from the overlay's current alpha. Fading 1 to 0 over 0.7 s gives alpha 0.5 at
    /// timer 0.35. Without an overlay it returns at once, so fade durations add no time.
    /// </summary>
    private IEnumerator FadeTo(float targetAlpha, float duration)
    {
        if (fadeOverlay == null)
        {
            yield break;
        }

        float startAlpha = fadeOverlay.alpha;

        if (duration <= 0f)
        {
            SetFade(targetAlpha);
            yield break;
        }

        float timer = 0f;

        while (timer < duration)
        {
            float t = timer / duration;
            SetFade(Mathf.Lerp(startAlpha, targetAlpha, t));

            timer += Time.deltaTime;
            yield return null;
        }

        SetFade(targetAlpha);
    }

    private void SetFade(float alpha)
    {
        if (fadeOverlay == null)
        {
            return;
        }

        fadeOverlay.alpha = Mathf.Clamp01(alpha);
        // Uses the unclamped value; once alpha is at or below 0.01 the overlay stops blocking
        // raycasts, so UI beneath it receives clicks again.
        fadeOverlay.blocksRaycasts = alpha > 0.01f;
    }

    private bool ConsumeAdvanceRequest()
    {
        if (!advanceRequested)
        {
            return false;
        }

        advanceRequested = false;
        return true;
    }

    private void ClearAdvanceRequest()
    {
        advanceRequested = false;
    }
}
