using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The cutscene's dialogue box: speaker name, typed text and a portrait on each side.
/// </summary>
public class CutsceneDialogueUI : MonoBehaviour
{
    [Header("Box")]
    [SerializeField] private GameObject dialogueBox;
    [SerializeField] private Text speakerNameText;
    [SerializeField] private Text dialogueText;

    [Header("Portraits")]
    [SerializeField] private Image leftPortrait;
    [SerializeField] private Image rightPortrait;

    public void HideInstant()
    {
        if (dialogueBox != null)
        {
            dialogueBox.SetActive(false);
        }
    }

    /// <summary>
    /// Types the line; a press during typing shows it whole, and the next press ends it.
    /// </summary>
    public IEnumerator PlayLine(CutsceneDialogueLine line, float secondsPerCharacter, System.Func<bool> consumeAdvanceRequest)
    {
        if (line.preLineDelay > 0f)
        {
            yield return new WaitForSeconds(line.preLineDelay);
        }

        if (dialogueBox != null)
        {
            dialogueBox.SetActive(true);
        }

        if (speakerNameText != null)
        {
            speakerNameText.text = line.speakerName;
        }

        ApplyPortraits(line);

        string text = line.text ?? string.Empty;

        if (secondsPerCharacter > 0f)
        {
            float timer = 0f;
            int visibleCharacters = 0;
            SetText(string.Empty);

            while (visibleCharacters < text.Length)
            {
                yield return null;

                if (consumeAdvanceRequest())
                {
                    break;
                }

                timer += Time.deltaTime;
                visibleCharacters = Mathf.Min(text.Length, Mathf.FloorToInt(timer / secondsPerCharacter));
                SetText(text.Substring(0, visibleCharacters));
            }
        }

        SetText(text);

        // The press that completed the typing was consumed above, so this waits for a new one.
        while (!consumeAdvanceRequest())
        {
            yield return null;
        }

        if (line.postLineDelay > 0f)
        {
            yield return new WaitForSeconds(line.postLineDelay);
        }
    }

    private void ApplyPortraits(CutsceneDialogueLine line)
    {
        SetPortraitSprite(leftPortrait, line.leftPortraitSprite);
        SetPortraitSprite(rightPortrait, line.rightPortraitSprite);

        // The quick override goes to the speaker's side, after the per-side sprites.
        Image speakerPortrait = line.speakerSide == CutsceneSpeakerSide.Left ? leftPortrait : rightPortrait;
        SetPortraitSprite(speakerPortrait, line.portraitSprite);

        if (speakerPortrait != null)
        {
            speakerPortrait.color = line.portraitColor;
        }
    }

    private static void SetPortraitSprite(Image portrait, Sprite sprite)
    {
        if (portrait != null && sprite != null)
        {
            portrait.sprite = sprite;
        }
    }

    private void SetText(string value)
    {
        if (dialogueText != null)
        {
            dialogueText.text = value;
        }
    }
}
