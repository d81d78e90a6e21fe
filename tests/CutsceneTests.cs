/*
 * Runs the intro scene and checks the timed camera move along markers and a curved path, the
 * dialogue box that types each line and advances on a key or a click, and the load of the fight
 * after the last line. Two tests drive the dialogue UI and the camera path component directly and
 * set their inputs by hand.
 */
using UnityEngine;
using Xunit;

public class CutsceneTests : SceneTest
{
    [Fact]
    public void IntroFollowsTheMarkersAndPathPlaysEachLineOnPressesThenLoadsTheFight()
    {
        Engine.Start("IntroScene");
        IntroScene intro = Scenes.Intro;
        Transform camera = intro.Camera.transform;

        // After the first frame the camera sits on its first marker at size 3 behind a full fade,
        // with the intro music looping.
        Engine.Step();
        Assert.Equal(new Vector3(-6f, 1f, -10f), camera.position);
        Assert.Equal(3f, intro.Camera.orthographicSize);
        Assert.Equal(1f, intro.Fade.alpha);
        Assert.Contains("[audio] IntroLocationMusic (loop)", Log.ToString());

        // Halfway along the path the camera is on its raised middle point, off the straight line.
        Seconds(3f - Time.time);
        // Seconds(3f - Time.time) brings the clock up to three seconds whatever the first step
        // took, and a y between 2.5 and 3 lies above both end heights of 1 and 1.5.
        Assert.InRange(camera.position.y, 2.5f, 3f);
        Seconds(1.5f);
        Assert.Equal(new Vector3(6f, 1.5f, -10f), camera.position);
        Assert.Equal(4f, intro.Camera.orthographicSize);

        // At 6.5 s the camera is on its centre marker and the boss at x = -2, but the box stays
        // hidden another half second; at 7 s it shows Red's line and the fade is gone.
        Seconds(2f);
        Assert.Equal(new Vector3(0f, 1f, -10f), camera.position);
        Assert.Equal(-2f, intro.Boss.position.x);
        Assert.False(intro.DialogueBox.activeSelf);

        Seconds(0.5f);
        Assert.True(intro.DialogueBox.activeSelf);
        Assert.Equal("Red", intro.Speaker.text);
        Assert.Equal(0f, intro.Fade.alpha);

        // Each line gets 2 s to type before its press advances, and the third press ends the
        // dialogue.
        for (int i = 0; i < 3; i++)
        {
            Seconds(2f);
            Press(KeyCode.Space);
        }

        // The fight loads between 0 and 0.9 s after the last press, and no director is left once
        // it has loaded.
        Assert.Null(Scenes.Fight);
        Seconds(0.9f);
        Assert.NotNull(Scenes.Fight);
        Assert.Null(GameObject.FindAnyObjectByType<CutsceneDirector>());
    }

    [Fact]
    public void DialogueTypesAPressCompletesTheLineAndTheNextEndsIt()
    {
        Engine.Start("IntroScene");
        IntroScene intro = Scenes.Intro;
        // Seven seconds is when the first line appears, so it is only partly typed.
        Seconds(7f);

        string typed = intro.Line.text;
        // The full line has 39 characters, so at most 38 means it is unfinished; StartsWith takes
        // the expected prefix first, here the typed part, and checks that the full line begins
        // with it.
        Assert.InRange(typed.Length, 1, 38);
        Assert.StartsWith(typed, "So you are the one who keeps this gate.");
        Assert.Equal("BossPortrait", intro.LeftPortrait.sprite.name);
        Assert.Equal("RedPortrait", intro.RightPortrait.sprite.name);

        // A press in mid-line completes the line instead of advancing, and 30 frames without input
        // leave it on screen.
        Press(KeyCode.Space);
        Assert.Equal("So you are the one who keeps this gate.", intro.Line.text);
        Engine.Step(30);
        Assert.Equal("Red", intro.Speaker.text);

        // Return advances to the next line, which starts empty.
        Press(KeyCode.Return);
        Assert.Equal("Warden", intro.Speaker.text);
        Assert.Equal("", intro.Line.text);
        // The line's own portrait goes to the speaker's side, with its colour.
        Assert.Equal("BossAngry", intro.LeftPortrait.sprite.name);
        Assert.Equal(new Color(1f, 0.8f, 0.8f), intro.LeftPortrait.color);
        Assert.Equal("RedPortrait", intro.RightPortrait.sprite.name);

        // One frame of the mouse button completes the Warden's line, as Space did Red's.
        Hold(1, KeyCode.Mouse0);
        Assert.Equal("Turn back, little knight.", intro.Line.text);
    }

    [Fact]
    public void ZeroSecondsPerCharacterShowsTheLineWholeAfterItsDelay()
    {
        Engine.Start("IntroScene");
        // After the director's first frame, which hides the box.
        Engine.Step();
        var ui = GameObject.FindAnyObjectByType<CutsceneDialogueUI>();
        // A hand-made line with a 0.5 s delay is played at zero seconds per character, with a skip
        // check that never fires.
        var line = new CutsceneDialogueLine { speakerName = "Red", text = "Now.", preLineDelay = 0.5f, speakerSide = CutsceneSpeakerSide.Right };
        ui.StartCoroutine(ui.PlayLine(line, 0f, () => false));

        // 0.4 s is still inside the delay.
        Seconds(0.4f);
        Assert.False(Scenes.Intro.DialogueBox.activeSelf);

        while (!Scenes.Intro.DialogueBox.activeSelf)
        {
            Engine.Step();
        }

        // Whole on the frame the box appears, not typed.
        Assert.Equal("Now.", Scenes.Intro.Line.text);
        // With no colour given on the line, the right-side portrait is white.
        Assert.Equal(Color.white, Scenes.Intro.RightPortrait.color);
    }

    [Fact]
    public void PathRunsAlongItsPointsByLengthAndIsInvalidWithAMissingPoint()
    {
        var path = new GameObject("Path").AddComponent<CutsceneCameraPath>();
        Transform Point(float x)
        {
            Transform point = new GameObject("Point").transform;
            point.position = new Vector3(x, 0f, 0f);
            return point;
        }

        // Points at 0, 1 and 4 give a length of 4, so t = 0.5 lands at x = 2 by distance rather
        // than on the middle point at x = 1.
        Scenes.Set(path, "points", new[] { Point(0f), Point(1f), Point(4f) });
        Assert.True(path.IsValid);
        Assert.Equal(0f, path.EvaluatePosition(0f).x);
        Assert.Equal(2f, path.EvaluatePosition(0.5f).x, 3);
        Assert.Equal(4f, path.EvaluatePosition(1f).x);

        // A null among the points makes the path invalid.
        Scenes.Set(path, "points", new[] { Point(0f), null });
        Assert.False(path.IsValid);
    }
}
