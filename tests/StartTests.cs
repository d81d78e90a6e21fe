/*
 * Feeds Program.Main scripted lines of a frame count and a key: lower-case keys are accepted, a
 * line with an unknown key or no frame count is skipped with a message, and the two accepted
 * 30-frame lines give statuses at t=0.50 and t=1.00.
 */
using System;
using System.IO;
using Xunit;

public class StartTests : SceneTest
{
    [Fact]
    public void StartReadsKeysInAnyCaseAndSkipsLinesThatAreNotFramesAndKeys()
    {
        Console.SetIn(new StringReader("30 d\n1 Jump\nx A\n30 a\n"));
        Program.Main(new[] { "GameScene" });
        string[] lines = Log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        string[] statuses = Array.FindAll(lines, line => line.StartsWith("t="));

        Assert.Equal(2, statuses.Length);
        Assert.StartsWith("t=0.50 | boss (-2.00, 0.00) facing right", statuses[0]);
        Assert.StartsWith("t=1.00 | boss (-3.00, 0.00) facing left", statuses[1]);
        Assert.Contains("Skipped '1 Jump': Jump is not a key.", lines);
        Assert.Contains(lines, line => line.StartsWith("Skipped 'x A'"));
    }
}
