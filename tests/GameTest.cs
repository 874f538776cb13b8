using System.Text.RegularExpressions;
using Xunit;

// The engine's state (time, input, random) is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh scene from the host and drives it with the host's own frames.
/// </summary>
public abstract class GameTest {

    protected Player player = new Player();
    protected EconomySystem economy { get { return player.economySystem; } }
    protected ExpeditionSystem expeditions { get { return player.expeditionSystem; } }
    protected MessengerSystem messenger { get { return player.messengerSystem; } }

    protected string Frame(float deltaTime = 0.5f, string input = null) {
        player.Step(deltaTime, input);
        return player.Render();
    }

    /// <summary>
    /// Plays the welcome, then stops every economy timer unless a test sets one.
    /// </summary>
    protected void StartQuiet() {
        PlayDialogue();
        economy.foodTickTime = economy.happinessTickTime = economy.gdpTickTime = 1e6f;
        economy.civilianEconomyTickTime = economy.barbarianGrowthTickTime = 1e6f;
    }

    /// <summary>
    /// Presses a key each frame until no conversation is left, and returns every screen shown.
    /// </summary>
    protected string PlayDialogue() {
        string screens = Frame();
        for (int i = 0; i < 200 && messenger.inConversation; i++) {
            screens += Frame(0.5f, "");
        }
        Assert.False(messenger.inConversation);
        return screens;
    }

    protected string Click(string label) {
        Match match = Regex.Match(player.Render(), @"\[(\d+)\] " + Regex.Escape(label) + @"( \(off\))?\r?$", RegexOptions.Multiline);
        Assert.True(match.Success, label);
        return Frame(0.01f, match.Groups[1].Value);
    }

    protected string Send(string command, int morePlus = 0) {
        Click("Commands");
        Click(command);
        for (int i = 0; i < morePlus; i++) {
            Click("+");
        }
        return Click("Send");
    }

    /// <summary>
    /// Runs one-second frames until something queues a conversation.
    /// </summary>
    protected void WaitForDialogue() {
        for (int i = 0; i < 500 && !messenger.inConversation; i++) {
            Frame(1.0f);
        }
    }

    protected string WaitAndPlayDialogue() {
        WaitForDialogue();
        return PlayDialogue();
    }

    /// <summary>
    /// Presses a key on each of a few frames, enough to type a short conversation's lines.
    /// </summary>
    protected string PressKeys() {
        string screen = "";
        for (int i = 0; i < 5; i++) {
            screen = Frame(0.5f, "");
        }
        return screen;
    }
}
