/*
 * Tests for the timed economy ticks: food upkeep and starvation, happiness loss, civilian income,
 * barbarian growth and war. Each test silences all timers with StartQuiet and then shortens only
 * the timer it checks. It then advances frames or waits for the resulting conversation, and
 * asserts on resource counts and screen text.
 */
using System.Text.RegularExpressions;
using Xunit;

public class EconomyTests : GameTest {

    [Fact]
    public void FoodUpkeepEmptiesTheStoreAndAWorkerStarves() {
        StartQuiet();
        // With no soldiers, only the four starting workers eat, so 20 food drops to 7 on the first
        // tick, an upkeep of 13.
        economy.soldiers = 0;
        economy.food = 20;
        economy.foodTickTime = 1.0f;
        Frame(1.0f);
        Assert.Equal(7, economy.food);
        Frame(1.0f);
        // The second tick needs 13 but only 7 is left: the store stops at 0, and one worker
        // starves, taking a happiness point (10 to 9).
        Assert.Equal(0, economy.food);
        Assert.Contains("A worker starved to death.", WaitAndPlayDialogue());
        Assert.Equal(3, economy.workers);
        Assert.Equal(9, economy.happinessPoints);
    }

    [Fact]
    public void StarvingWithNobodyLeftEndsTheGame() {
        StartQuiet();
        // With no workers or soldiers and no food, there is nobody left to starve, so the game
        // ends instead.
        economy.workers = economy.soldiers = 0;
        economy.food = 0;
        economy.foodTickTime = 1.0f;
        Assert.Contains("Your kingdom has starved.", WaitAndPlayDialogue());
        Assert.Contains("GAME OVER", Frame());
    }

    [Fact]
    public void UnhappyPeopleTakeATradePointAway() {
        StartQuiet();
        // Zero happiness with zero farming makes the happiness tick remove the only trade point.
        economy.happinessPoints = economy.farmingPoints = 0;
        economy.tradePoints = 1;
        economy.happinessTickTime = 1.0f;
        Assert.Contains("A trade route is lost.", WaitAndPlayDialogue());
        Assert.Equal(0, economy.tradePoints);
    }

    [Fact]
    public void LowCivilianGoldPerTownCostsHappiness() {
        StartQuiet();
        economy.gdpTickTime = 1.0f;
        // The starting civilian gold is low enough for the gdp tick to cost 2 happiness, 10 down
        // to 8.
        Assert.Contains("The people are poor and lose 2 happiness.", WaitAndPlayDialogue());
        Assert.Equal(8, economy.happinessPoints);
    }

    [Fact]
    public void CivilianIncomeGrowsByTownsAndForumsTimesHappiness() {
        StartQuiet();
        economy.towns = 2;
        economy.forums = 1;
        economy.happinessPoints = 4;
        economy.civilianEconomyTickTime = 1.0f;
        Frame(1.0f);
        // With two towns, one forum and 4 happiness, one civilian tick brings civilian gold to 14.
        Assert.Equal(14, economy.civilianGoldCoin);
    }

    [Fact]
    public void GrowingBarbariansDeclareWarAndShowTheWarning() {
        StartQuiet();
        economy.enemyBarbarians = 15;
        economy.barbarianGrowthTickTime = 5.0f;
        // The warning appears in the same frame that the barbarian count rises from 15 to 16.
        Assert.Contains("The barbarians are attacking!", Frame(1.0f));
        Assert.Equal(16, economy.enemyBarbarians);
        Assert.Contains("16 barbarians are attacking the Green Vale!", PlayDialogue());
        Assert.True(economy.inWar);
        Assert.Contains("The barbarians are attacking!", Frame());
    }

    [Fact]
    public void WonWarPaysItsLootAndHidesTheWarning() {
        StartQuiet();
        economy.enemyBarbarians = 1;
        economy.soldiers = 10;
        economy.attackPoints = economy.skillPoints = 5;
        economy.warTickTime = 1.0f;
        Frame();
        // The warning is shown by hand so that the final assertion proves the win hides it again.
        player.userInterfaceSystem.underAttackText.gameObject.SetActive(true);
        economy.inWar = true;
        UnityEngine.Random.InitState(3);
        string screens = "";
        // A war can take several rounds of dialogue. The loop stops when the war ends or after ten
        // rounds.
        for (int i = 0; i < 10 && economy.inWar; i++) {
            screens += WaitAndPlayDialogue();
        }
        Assert.Contains("We won the war, Aldric!", screens);
        int loot = int.Parse(Regex.Match(screens, @"We took (\d+) gold").Groups[1].Value);
        Assert.InRange(loot, 5, 9);
        // Starting gold is 150, so the gold balance must equal 150 plus the loot reported in the
        // text.
        Assert.Equal(150 + loot, economy.goldCoin);
        Assert.DoesNotContain("The barbarians are attacking!", Frame());
    }

    [Fact]
    public void LostWarShowsGameOverAndStopsEveryTick() {
        StartQuiet();
        economy.soldiers = 0;
        economy.enemyBarbarians = 5;
        economy.warTickTime = 1.0f;
        economy.inWar = true;
        Assert.Contains("The barbarians have overrun the Green Vale.", WaitAndPlayDialogue());
        // After the loss, a one-second food tick over a five-second frame still leaves food at
        // 300, which shows that the ticks have stopped.
        economy.foodTickTime = 1.0f;
        Assert.Contains("GAME OVER", Frame(5.0f));
        Assert.Equal(300, economy.food);
    }
}
