/*
 * Tests for the opening screen and the command window. The welcome is typed in and the resource
 * panel is shown. Opening the command window pauses the economy, and a send goes through only when
 * requirements hold. A running expedition's progress block fills up, and a recruit choice is made
 * by clicking its line.
 */
using System.Text.RegularExpressions;
using Xunit;

public class StartTests : GameTest {

    [Fact]
    public void StartShowsTheResourcePanelAndTypesTheWelcome() {
        string screen = Frame();
        Assert.Contains("Food: 300\n", screen);
        Assert.Contains("Free space: 4\n", screen);
        for (int i = 1; i <= 8; i++) {
            // Each 0.05 second frame adds one character of the welcome, so after i frames the
            // first i letters show.
            Assert.Contains("      " + "Welcome,".Substring(0, i) + "\n", Frame(0.05f));
        }
        for (int i = 0; i < 40; i++) {
            screen = Frame(0.05f);
        }
        Assert.Contains("Advisor\n      Welcome, Aldric, ruler of the Green Vale!\n", screen);
    }

    [Fact]
    public void CommandWindowPausesTheGameAndSendsWhenRequirementsHold() {
        StartQuiet();
        economy.foodTickTime = 1.0f;
        Click("Commands");
        Assert.True(player.userInterfaceSystem.inCommandWindow);
        // While the window is open, a five-second frame with a one-second food tick leaves food at
        // 300.
        Frame(5.0f);
        Assert.Equal(300, economy.food);

        Assert.Contains("Workers: 1\n", Click("Build house"));
        // The worker count does not go below 1.
        Assert.Contains("Workers: 1\n", Click("-"));
        Click("+");
        string screen = Click("Send");
        Assert.False(player.userInterfaceSystem.inCommandWindow);
        Assert.DoesNotContain("Send", screen);
        Assert.Contains("Building a house\n      0%\n", screen);
        // Sending a house with two workers takes timber down to 120 and moves both workers away.
        Assert.Equal(120, economy.timber);
        Assert.Equal(2, economy.workers);
        Assert.Equal(2, economy.unitsInExpedition);

        economy.timber = 0;
        Click("Commands");
        Assert.Contains("] Send (off)", Click("Build house"));
        // With no timber the Send line is marked off, and clicking it keeps the window open with
        // nobody sent.
        Click("Send");
        Assert.True(player.userInterfaceSystem.inCommandWindow);
        Assert.Equal(2, economy.workers);
    }

    [Fact]
    public void TaskBlockFillGrowsAndGoesWhenTheBuildingIsDone() {
        StartQuiet();
        Send("Build house");
        int last = -1;
        for (int i = 0; i < 3; i++) {
            // The percentage after the task name must rise on each of three one-second frames.
            int fill = int.Parse(Regex.Match(Frame(1.0f), @"Building a house\n +(\d+)%").Groups[1].Value);
            Assert.True(fill > last);
            last = fill;
        }
        string screens = WaitAndPlayDialogue();
        Assert.Contains("A new house was built.", screens);
        Assert.DoesNotContain("Building a house", Frame());
        Assert.Equal(3, economy.houses);
        // Building the house brings the house count to 3 and raises happiness from 10 to 11.
        Assert.Equal(11, economy.happinessPoints);
        Assert.Equal(4, economy.workers);
        Assert.Equal(0, economy.unitsInExpedition);
    }

    [Fact]
    public void RecruitChoiceLineIsClickedToRunItsCallback() {
        StartQuiet();
        Send("Recruit");
        WaitForDialogue();
        string screen = PressKeys();
        Assert.Contains("] Soldier\n", screen);
        // Only the choices are numbered lines; the recruit's message line is not clickable.
        Assert.DoesNotContain("] A new recruit", screen);
        Click("Soldier");
        Assert.False(messenger.inConversation);
        // Choosing Soldier brings the soldier count to 3 and returns the recruit's space from the
        // away count.
        Assert.Equal(3, economy.soldiers);
        Assert.Equal(0, economy.unitsInExpedition);
    }
}
