/*
 * Tests for expeditions sent from the command window: scouting, trading, training, tax, building,
 * research, farming and mining. They check the costs taken at sending, the rewards on return, and
 * that units come home. Requirement checks and tick speed are tested through TicksToBuildHouse. It
 * rebuilds the player and counts the one-second frames until a house expedition ends.
 */
using Xunit;

public class ExpeditionTests : GameTest {

    [Fact]
    public void ScoutFindsResourcesAndComesBack() {
        StartQuiet();
        UnityEngine.Random.InitState(4);
        // Sending scout takes 10 food at once (300 to 290), before any reward is added.
        Send("Scout");
        Assert.Equal(290, economy.food);
        Assert.Matches(@"We found \d+ food and \d+ timber\.", WaitAndPlayDialogue());
        // After the 10 food cost, the final range means the scout found between 100 and 119 food.
        Assert.InRange(economy.food, 390, 409);
        Assert.InRange(economy.timber, 200, 229);
        Assert.Equal(4, economy.workers);
        Assert.Equal(0, economy.unitsInExpedition);
    }

    [Fact]
    public void TradeSellsIronForProfitAndKeepsItsRoute() {
        StartQuiet();
        economy.tradePoints = 1;
        UnityEngine.Random.InitState(4);
        Send("Trade");
        Assert.Matches(@"The trade went well: \d+ gold profit\.", WaitAndPlayDialogue());
        Assert.InRange(economy.goldCoin, 200, 205);
        Assert.Equal(30, economy.iron);
        // A successful trade keeps its route: the trade points stay at 1.
        Assert.Equal(1, economy.tradePoints);
        Assert.Equal(4, economy.workers);
    }

    [Fact]
    public void TrainingGivesEachSoldierAPoint() {
        StartQuiet();
        Send("Train soldiers", 1);
        // Both soldiers leave at sending, so none are home until the expedition returns.
        Assert.Equal(0, economy.soldiers);
        WaitAndPlayDialogue();
        Assert.Equal(5, economy.attackPoints + economy.defencePoints + economy.skillPoints);
        Assert.Equal(2, economy.soldiers);
        Assert.Equal(0, economy.unitsInExpedition);
    }

    [Fact]
    public void TaxPaysGoldByTownsAndCostsHappiness() {
        StartQuiet();
        Assert.Matches(@"We collected \d+ gold in taxes\.", Send("Collect tax") + WaitAndPlayDialogue());
        Assert.InRange(economy.goldCoin, 164, 219);
        // Collecting tax lowers happiness from 10 to 5.
        Assert.Equal(5, economy.happinessPoints);
    }

    [Fact]
    public void BuildCannonAddsOneCannon() {
        StartQuiet();
        Send("Build cannon");
        Assert.Equal(20, economy.iron);
        WaitAndPlayDialogue();
        Assert.Equal(1, economy.cannons);
    }

    [Fact]
    public void ResearchAddsOnePoint() {
        StartQuiet();
        economy.academies = 1;
        Send("Research");
        WaitAndPlayDialogue();
        Assert.Equal(2, economy.workshopPoints + economy.farmingPoints + economy.miningPoints + economy.trainingPoints + economy.constructionPoints);
    }

    [Fact]
    public void FarmingWithoutHappinessYieldsTheBaseFood() {
        StartQuiet();
        economy.happinessPoints = 0;
        Send("Farm");
        WaitAndPlayDialogue();
        Assert.InRange(economy.food, 325, 329);
    }

    [Fact]
    public void MiningWithoutHappinessYieldsTheBaseIron() {
        StartQuiet();
        economy.mines = 1;
        economy.happinessPoints = 0;
        Send("Mine");
        WaitAndPlayDialogue();
        Assert.InRange(economy.iron, 65, 69);
    }

    [Fact]
    public void WorkersSentOnAnyCommandComeBack() {
        StartQuiet();
        economy.mines = economy.academies = 1;
        // Setting the workers flag on these five factories lets each command take workers.
        foreach (ExpeditionSystem.ExpeditionFactory factory in new[] { expeditions.farming, expeditions.mining, expeditions.buildCannon, expeditions.tax, expeditions.research }) {
            factory.workers = true;
        }
        foreach (string command in new string[] { "Farm", "Mine", "Build cannon", "Collect tax", "Research" }) {
            Send(command, 2);
            // Two workers are away during each expedition, and all four are back once its dialogue
            // has played.
            Assert.Equal(2, economy.workers);
            WaitAndPlayDialogue();
            Assert.Equal(4, economy.workers);
            Assert.Equal(0, economy.unitsInExpedition);
        }
    }

    [Fact]
    public void RequirementsCompareOnlyFlaggedUnitsAndMoveCostsAway() {
        StartQuiet();
        // Tax flags no units, so even 99 of each still meets its requirements.
        Assert.True(expeditions.IsMeetExpeditionRequirements(ExpeditionSystem.ExpeditionType.Tax, 99, 99, 99));
        Assert.False(expeditions.IsMeetExpeditionRequirements(ExpeditionSystem.ExpeditionType.Scout, 5, 0, 0));
        Assert.False(expeditions.IsMeetExpeditionRequirements(ExpeditionSystem.ExpeditionType.Trade, 1, 0, 0));
        // Gold spent goes to the civilians, and the recruit's house space counts as away.
        Assert.Contains("Free space: 3\n", Send("Recruit"));
        Assert.Equal(120, economy.goldCoin);
        Assert.Equal(30, economy.civilianGoldCoin);
        Assert.Equal(1, economy.unitsInExpedition);
    }

    int TicksToBuildHouse(int constructionPoints, int morePlus, float constructionMultiplier) {
        // A new Player gives each call a fresh game, so earlier runs in the same test leave no
        // state behind.
        player = new Player();
        StartQuiet();
        economy.constructionPoints = constructionPoints;
        // The multiplier at index 1 of the house's tick speeds is set here, which lets a test push
        // it negative.
        expeditions.buildHouse.tickSpeeds[1].multiplier = constructionMultiplier;
        Send("Build house", morePlus);
        int ticks = 0;
        // The frame count until the return conversation measures the build time; 500 frames is the
        // cap.
        for (; ticks < 500 && !messenger.inConversation; ticks++) {
            Frame(1.0f);
        }
        return ticks;
    }

    [Fact]
    public void EconomyPointsSpeedUpAnExpedition() {
        Assert.Equal(40, TicksToBuildHouse(0, 0, 1));
        // Four construction points cut the build from 40 one-second ticks to 8.
        Assert.Equal(8, TicksToBuildHouse(4, 0, 1));
    }

    [Fact]
    public void TickSpeedCountsTheExpeditionsUnitsAndNeverFallsBelowBase() {
        // All 4 workers go, so the economy has none, yet they add 2 to the base 1.
        Assert.Equal(14, TicksToBuildHouse(0, 3, 1));
        // A multiplier of -5 with 2 points would slow the build, yet it still takes the base 40
        // ticks.
        Assert.Equal(40, TicksToBuildHouse(2, 0, -5));
    }

    [Fact]
    public void WarResetsExpeditionProgress() {
        StartQuiet();
        Send("Build house");
        Frame(1.0f);
        // Two one-second frames bring the house to 5%.
        Assert.Contains("Building a house\n      5%\n", Frame(1.0f));
        economy.inWar = true;
        // Declaring war drops the progress back to 0%.
        Assert.Contains("Building a house\n      0%\n", Frame(1.0f));
    }
}
