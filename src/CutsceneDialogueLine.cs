/*
 * Holds the data for one line of cutscene dialogue: speaker name, text, optional portrait sprites,
 * the speaker's side, delays before and after the line, and a portrait tint that defaults to
 * white.
 */
using UnityEngine;

[System.Serializable]
public class CutsceneDialogueLine
{
    public string speakerName;

    [Header("Portraits")]
    [Tooltip("Quick sprite override for the current speaker on this line.")]
    public Sprite portraitSprite;
    [Tooltip("Optional left portrait sprite for this exact line. Use it to swap emotions.")]
    public Sprite leftPortraitSprite;
    [Tooltip("Optional right portrait sprite for this exact line. Use it to swap emotions.")]
    public Sprite rightPortraitSprite;

    [Header("Text")]
    [TextArea(2, 6)]
    public string text;

    public CutsceneSpeakerSide speakerSide;
    public float preLineDelay;
    public float postLineDelay;
    public Color portraitColor = Color.white;
}
