/*
 * Stores the cutscene script that CutsceneDirector reads as an asset: dialogue lines, the three
 * camera marker ids, phase durations in seconds, the typing speed default and the exit scene.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Fallen Enemy/Cutscene Timeline", fileName = "CutsceneTimeline")]
public class CutsceneTimeline : ScriptableObject
{
    public CutsceneDialogueLine[] dialogueLines;

    [Header("Camera Markers")]
    public string firstCameraMarkerId = "BossIntro";
    public string secondCameraMarkerId = "RedIntro";
    public string dialogueCameraMarkerId = "Dialogue";

    [Header("Intro Timing")]
    public float startFadeInDuration = 1.1f;
    public float firstHoldDuration = 0.9f;
    public float cameraMoveDuration = 2.0f;
    public float secondHoldDuration = 0.8f;
    public float darkFadeDuration = 0.7f;
    public float darkHoldDuration = 0.35f;
    public float dialogueFadeInDuration = 0.65f;

    [Header("Dialogue")]
    public float defaultSecondsPerCharacter = 0.035f;

    [Header("Exit")]
    public bool loadNextSceneOnEnd = true;
    public string nextSceneName = "GameScene";
    public float endFadeDuration = 0.8f;
}
