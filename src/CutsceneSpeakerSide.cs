/// <summary>
/// Two values naming the side, left or right, for a cutscene speaker.
/// </summary>
public enum CutsceneSpeakerSide
{
    Left,
    Right
}
