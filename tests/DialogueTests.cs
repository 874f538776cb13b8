/*
 * Tests for how conversations are typed and advanced and how they end. They cover key presses,
 * queued messages with arguments, ending a conversation early, and choice lines. Each test drives
 * the game through the shared frame and click helpers and reads the rendered screen text.
 */
using System.Collections.Generic;
using Xunit;

public class DialogueTests : GameTest {

    [Fact]
    public void AKeyFinishesTheLineThenMovesToTheNextMessage() {
        // The first frame starts the welcome. Each 0.05 second frame then types one more
        // character, so only the first letter is shown here.
        Frame();
        Assert.Contains("      W\n", Frame(0.05f));
        // An empty input counts as a key press: the first press completes the half-typed line at
        // once.
        Assert.Contains("      Welcome, Aldric, ruler of the Green Vale!\n", Frame(0.05f, ""));
        Assert.Contains("      Your people wait for your commands.\n", Frame(0.05f, ""));
        Assert.Contains("(Enter)", Frame(0.05f));
        // Once the prompt shows, the next press leaves the welcome, and the following message
        // starts typing from its first character.
        Assert.DoesNotContain("Welcome", Frame(0.05f, ""));
        Assert.Contains("      S\n", Frame(0.05f));

        PlayDialogue();
        // The list entry 42 is formatted into the queued message's text.
        messenger.QueueDialogueConversation(messenger.taxCollected, new List<object> { 42 }, null, null);
        Assert.Contains("We collected 42 gold in taxes.", PlayDialogue());
    }

    [Fact]
    public void EndingAConversationEarlyStillRunsItsCallback() {
        StartQuiet();
        bool ran = false;
        messenger.QueueDialogueConversation(messenger.builtCannon, null, null, () => { ran = true; });
        Frame();
        Assert.Contains("Builder", Frame(0.05f));
        // The callback must run even though the conversation is cut off before its lines are
        // played.
        messenger.EndCurrentConversation();
        Assert.True(ran);
        Assert.False(messenger.inConversation);
        Assert.DoesNotContain("Builder", Frame());
    }

    [Fact]
    public void ScoutedNewLandChoicesSitOnTheLastLinesAndSettleOpensTheCommandWindow() {
        StartQuiet();
        UnityEngine.Random.InitState(9);
        Send("Scout");
        WaitForDialogue();
        string screen = PressKeys();
        Assert.Contains("      We found new land, Aldric!\n", screen);
        Assert.Contains("] Leave it\n", screen);
        Click("Settle it");
        Assert.False(messenger.inConversation);
        Assert.True(player.userInterfaceSystem.inCommandWindow);
        Assert.Equal(4, economy.workers);
        Assert.Equal(0, economy.unitsInExpedition);
    }
}
