/*
 * Runs a timer-driven colony economy. Each frame, Update advances separate accumulators for food
 * upkeep, happiness, GDP checks, and either war rounds or peacetime income and barbarian growth.
 * All of them pause while the game is over, a conversation is showing or a command window is open.
 * Most losses are not applied here but wrapped in callbacks handed to
 * MessengerSystem.QueueDialogueConversation with the message announcing them, while a few counters
 * change at once. Random picks among categories follow one pattern: codes for the non-empty
 * categories are listed and one is chosen uniformly. Peaceful frames reset the private battle
 * state, so each war starts from a snapshot of the army and the barbarian count.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Update reads messengerSystem and userInterfaceSystem on every frame before doing anything else,
/// so both references must be assigned for this component to run.
/// </summary>
public class EconomySystem : MonoBehaviour {

    /// <summary>
    /// The values are explicit. GetBalanceByType maps every member except None, SetBalanceByType
    /// maps only seven and GetResourceFactoryByType maps eighteen; a member that is not mapped logs
    /// an error.
    /// </summary>
    public enum ResourceType {
        None = 0,
        Food = 1,
        Timber = 2,
        Iron = 3,
        GoldCoin = 4,
        AttackPoint = 5,
        DefencePoint = 6,
        SkillPoint = 7,
        TradePoint = 8,
        ResearchPoint = 9,
        WorkshopPoint = 10,
        FarmingPoint = 11,
        MiningPoint = 12,
        TrainingPoint = 13,
        ConstructionPoint = 14,
        HappinessPoint = 15,
        PopSpace = 16,
        Worker = 17,
        Soldier = 18,
        Cannon = 19,
        Town = 20,
        House = 21,
        Mine = 22,
        Farm = 23,
        Workshop = 24,
        GuardTower = 25,
        Academy = 26,
        Barracks = 27,
        Forum = 28,
    }

    /// <summary>
    /// Serializable, so each factory field below can be filled in the inspector. It only carries a
    /// title and an icon sprite, which GetResourceFactoryByType returns per type.
    /// </summary>
    [System.Serializable]
    public class ResourceFactory {

        public string titleName;

        public Sprite iconSprite;

    }

    public UserInterfaceSystem userInterfaceSystem;
    public MessengerSystem messengerSystem;

    public string rulerName;
    public string rulerOf;

    /// <summary>
    /// Chooses between battle rounds and the peacetime branch of Update. In this class it is set
    /// and cleared only inside callbacks passed to the messenger.
    /// </summary>
    public bool inWar;
    /// <summary>
    /// Set directly when a loss is detected, so Update stops from the next frame onward no matter
    /// when the queued game-over callback runs.
    /// </summary>
    public bool gameOver;

    /// <summary>
    /// These are seconds between ticks. Each accumulator is compared with &gt;= and then reset to
    /// zero, so any time past the tick length is dropped rather than carried into the next tick.
    /// </summary>
    public float foodTickTime;
    public float happinessTickTime;
    public float gdpTickTime;
    public float civilianEconomyTickTime;
    public float warTickTime;
    public float barbarianGrowthTickTime;

    /// <summary>
    /// Used only by the peacetime income formula; the forum rate is multiplied by happiness there,
    /// the town rate is not.
    /// </summary>
    public int civilianEconomyGoldCoinPerTown;
    public int civilianEconomyGoldCoinPerForum;

    [Header("Resources")]
    public int food;
    public int timber;
    public int iron;
    public int goldCoin;
    public int attackPoints;
    public int defencePoints;
    public int skillPoints;
    public int workers;
    public int soldiers;
    public int cannons;
    public int towns;
    public int houses;
    public int mines;
    public int farms;
    public int workshops;
    public int guardTowers;
    public int academies;
    public int barracks;
    public int forums;

    [Header("Factory")]
    public ResourceFactory foodFactory;
    public ResourceFactory timberFactory;
    public ResourceFactory ironFactory;
    public ResourceFactory goldCoinFactory;
    public ResourceFactory workersFactory;
    public ResourceFactory soldiersFactory;
    public ResourceFactory cannonsFactory;
    public ResourceFactory townsFactory;
    public ResourceFactory housesFactory;
    public ResourceFactory minesFactory;
    public ResourceFactory farmsFactory;
    public ResourceFactory workshopsFactory;
    public ResourceFactory guardTowersFactory;
    public ResourceFactory academiesFactory;
    public ResourceFactory barracksFactory;
    public ResourceFactory forumsFactory;
    public ResourceFactory tradeRouteFactory;
    public ResourceFactory popSpaceFactory;

    [Header("Hidden")]
    public int enemyBarbarians;
    public int barbarianAttackPoints;
    public int barbarianDefencePoints;
    public int barbarianSkillPoints;
    /// <summary>
    /// Grows only from peacetime income and is read only by the GDP check. It is separate from
    /// goldCoin, which war loot adds to.
    /// </summary>
    public int civilianGoldCoin;
    public int tradePoints;
    public int researchPoints;
    public int workshopPoints;
    public int farmingPoints;
    public int miningPoints;
    public int trainingPoints;
    public int constructionPoints;
    /// <summary>
    /// Can fall below zero through war building losses, which have no floor. The happiness tick
    /// treats any value of zero or less as unhappy.
    /// </summary>
    public int happinessPoints;
    /// <summary>
    /// Reduces popSpace and, while above zero, prevents the starvation game-over even when no
    /// workers or soldiers remain.
    /// </summary>
    public int unitsInExpedition;

    float foodTickDelta;
    float happinessTickDelta;
    float gdpTickDelta;
    float civilianEconomyTickDelta;
    float warTickDelta;
    bool warEnemyTurn;
    /// <summary>
    /// The player's shared battle hit pool. It is refilled to soldiers + cannons in peace and
    /// whenever it empties on the enemy's turn; each emptying costs one soldier or cannon.
    /// </summary>
    int warHp;
    /// <summary>
    /// The barbarians' shared hit pool. It is refilled to the current barbarian count in peace and
    /// after each kill, so a larger horde needs more damage per kill.
    /// </summary>
    int barbarianWarHp;
    float barbarianGrowthTickDelta;
    /// <summary>
    /// Counts war ticks since the war began, including the deciding tick; once past 10, buildings
    /// start to fall each round.
    /// </summary>
    int warTicks;
    int warGoldLoot;

    /// <summary>
    /// Units away on expedition cost nothing here. Example: 2 workers and 1 soldier give 1 + 6 + 5
    /// = 12 food per food tick.
    /// </summary>
    public int foodExpenses { get { return 1 + (workers * 3) + (soldiers * 5); }}

    public int popCap { get { return houses * 5; }}
    
    /// <summary>
    /// Can be negative, because nothing here keeps units within the cap. Example: 3 houses give a
    /// cap of 15; 8 workers, 4 soldiers and 1 unit away leave 2.
    /// </summary>
    public int popSpace { get { return popCap - workers - soldiers - unitsInExpedition; }}

    void Update() {
        // Returning early freezes every accumulator, so time spent in conversations or command
        // windows never counts toward any tick.
        if (gameOver || messengerSystem.inConversation || userInterfaceSystem.inCommandWindow) {
            return;
        }

        foodTickDelta += Time.deltaTime;
        if (foodTickDelta >= foodTickTime) {
            foodTickDelta = 0.0f;
            // Food is clamped at zero, so once stores run out the starvation checks run on every
            // food tick until food is raised again.
            food = Mathf.Max(0, food - foodExpenses);
            if (food <= 0) {
                if (workers + soldiers > 0) {
                    // There is at most one starvation roll per tick: a 25% chance that one unit of
                    // a randomly chosen non-empty kind dies.
                    if (Random.Range(0, 100) < 25) {
                        var rlist = new List<int>();
                        if (workers > 0) { rlist.Add(1); }
                        if (soldiers > 0) { rlist.Add(2); }
                        // Only kinds with a positive count are listed, and the outer check makes
                        // the list non-empty. The pick is uniform over kinds, not units: 1 worker
                        // and 20 soldiers still give each kind 50%.
                        int idx = rlist[Random.Range(0, rlist.Count)];
                        if (idx == 1) {
                            // The decrement lives in the callback, so workers is not changed by
                            // this tick itself.
                            System.Action onAction = () => { workers--; };
                            messengerSystem.QueueDialogueConversation(messengerSystem.workerStarve, null, null, onAction);
                        } else if (idx == 2){
                            System.Action onAction = () => { soldiers--; };
                            messengerSystem.QueueDialogueConversation(messengerSystem.soldierStarve, null, null, onAction);

                            // Called directly rather than in the callback, so the soldier's stat
                            // loss is queued in the same frame as the starvation message.
                            SoldierDied();
                        }

                        // Unlike the unit loss, this drop is applied immediately. It is skipped at
                        // zero, so starvation alone never pushes happiness below zero.
                        if (happinessPoints > 0) {
                            happinessPoints--; // Your people are becoming unhappy with you!!!
                        }
                    }
                } else if (unitsInExpedition <= 0){
                    if (Random.Range(0, 100) < 25) {
                        gameOver = true;
                        System.Action onAction = () => { userInterfaceSystem.GameOver(); };
                        messengerSystem.QueueDialogueConversation(messengerSystem.youStarve, null, null, onAction);
                    }
                }     
            }
        }

        happinessTickDelta += Time.deltaTime;
        if (happinessTickDelta >= happinessTickTime) {
            happinessTickDelta = 0.0f;
            // This needs happiness at zero or below, a 50% roll and at least one positive point
            // pool. One pool is then chosen uniformly among the positive ones and loses a point
            // through its callback.
            if (happinessPoints <= 0 && Random.Range(0, 100) < 50 && (tradePoints + researchPoints + workshopPoints + farmingPoints + miningPoints + trainingPoints) > 0) {
                var rlist = new List<int>();
                if (tradePoints > 0) { rlist.Add(1); }
                if (researchPoints > 0) { rlist.Add(2); }
                if (workshopPoints > 0) { rlist.Add(3); }
                if (farmingPoints > 0) { rlist.Add(4); }
                if (miningPoints > 0) { rlist.Add(5); }
                if (trainingPoints > 0) { rlist.Add(6); }
                int idx = rlist[Random.Range(0, rlist.Count)];
                if (idx == 1) {
                    System.Action onAction = () => { tradePoints--; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.unhappyTradePoints, null, null, onAction);
                } else if (idx == 2) {
                    System.Action onAction = () => { researchPoints--; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.unhappyResearchPoints, null, null, onAction);
                } else if (idx == 3) {
                    System.Action onAction = () => { workshopPoints--; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.unhappyWorkshopPoints, null, null, onAction);
                } else if (idx == 4) {
                    System.Action onAction = () => { farmingPoints--; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.unhappyFarmingPoints, null, null, onAction);
                } else if (idx == 5) {
                    System.Action onAction = () => { miningPoints--; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.unhappyMiningPoints, null, null, onAction);
                } else if (idx == 6) {
                    System.Action onAction = () => { trainingPoints--; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.unhappyTrainingPoints, null, null, onAction);
                }
            }
        }

        gdpTickDelta += Time.deltaTime;
        if (gdpTickDelta >= gdpTickTime) {
            gdpTickDelta = 0.0f;
            if (Random.Range(0, 100) < 50) {
                // Both bars scale with towns. Example with 2 towns: 300 civilian gold gives 150
                // per town, which is below 200, so 2 happiness is charged. 1000 gold gives 500,
                // which is below 2000, so 1 is charged.
                int gdppertown = Mathf.FloorToInt((float)civilianGoldCoin / towns);
                int happiness = 0;
                if (gdppertown < 100 * towns) {
                    happiness = 2;
                } else if (gdppertown < 1000 * towns) {
                    happiness = 1;
                }
                // Nothing is charged when happiness is below the penalty, so this check never
                // drives happiness negative. The penalty is both a message argument and captured
                // by the callback.
                if (happiness > 0 && happinessPoints >= happiness) {
                    var args = new object[] { happiness };
                    System.Action onAction = () => { happinessPoints -= happiness; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.unhappyGdp, new List<object>(args), null, onAction);
                }
            }
        }

        if (inWar) {
            warTickDelta += Time.deltaTime;
            if (warTickDelta >= warTickTime) {
                warTickDelta = 0.0f;

                warTicks++;
                // Victory is tested before defeat, so a tick with no barbarians left counts as a
                // win even if the army is gone.
                if (enemyBarbarians <= 0) { // We won!! :D
                    System.Action onAction = () => { inWar = false; };
                    messengerSystem.QueueDialogueConversation(messengerSystem.warWin, null, null, onAction);
                    
                    // Loot is queued as a second conversation after the win message; goldCoin
                    // changes only in its callback.
                    if (warGoldLoot > 0) {
                        var args = new object[] { warGoldLoot };
                        System.Action onLootAction = () => { goldCoin += warGoldLoot; };
                        messengerSystem.QueueDialogueConversation(messengerSystem.goldLoot, new List<object>(args), null, onLootAction);
                    }
                } else if (soldiers + cannons + guardTowers <= 0 ) {
                    gameOver = true;
                    System.Action onAction = () => { userInterfaceSystem.GameOver(); };
                    messengerSystem.QueueDialogueConversation(messengerSystem.warLost, null, null, onAction);
                } else {
                    // Turns alternate every tick. The peace branch sets warEnemyTurn to true, so
                    // barbarians always strike first in a new war.
                    if (warEnemyTurn) {
                        // Each guard tower counts as two defence, and damage never drops below 1.
                        // Example: 10 barbarian attack against 4 defence and 2 towers gives 10 - 8
                        // = 2.
                        int attackPts = Mathf.Max(1, barbarianAttackPoints - (defencePoints + 2 * guardTowers));
                        // Chance compares total barbarian skill with player skill, and the added 1
                        // keeps the denominator positive when army or skill is zero. Example: 4
                        // barbarians with 2 skill give 8; 3 units with 1 skill give 4; 70 * 8 / 4
                        // = 140, and anything 100 or above always hits.
                        int hitchance = Mathf.RoundToInt(70.0f * ((1.0f * enemyBarbarians * barbarianSkillPoints) / (1.0f + (soldiers + cannons) * skillPoints)));
                        if (Random.Range(0, 100) < hitchance) {
                            warHp -= attackPts;
                        }
                        // The pool is checked on every enemy turn, hit or not. It is refilled from
                        // soldiers + cannons as read here, before this round's loss is queued.
                        if (warHp <= 0) {
                            warHp = soldiers + cannons;
                            if (soldiers + cannons > 0) {

                                var rlist = new List<int>();
                                if (soldiers > 0) { rlist.Add(1); }
                                if (cannons > 0) { rlist.Add(2); }
                                // The choice is uniform between the two kinds, regardless of how
                                // many of each remain.
                                int idx = rlist[Random.Range(0, rlist.Count)];
                                if (idx == 1) {
                                    System.Action onAction = () => { soldiers--; };
                                    messengerSystem.QueueDialogueConversation(messengerSystem.warLostSoldier, null, null, onAction);
                                    // A soldier lost in battle also costs one attack, defence or
                                    // skill point, chosen by SoldierDied.
                                    SoldierDied();

                                } else {
                                    System.Action onAction = () => { cannons--; };
                                    messengerSystem.QueueDialogueConversation(messengerSystem.warLostCannon, null, null, onAction);

                                }
                            }
                        }
                    } else {
                        // Damage is 0 when barbarian defence is at least player attack. Hits then
                        // do nothing, and only cannons and towers wound.
                        int attackPts = Mathf.Max(0, attackPoints - barbarianDefencePoints);
                        // The ratio is capped by a fresh roll from 80 to 89, since the int upper
                        // bound is excluded. enemyBarbarians is positive here, because the victory
                        // branch took zero. Example: 3 units with 2 skill against 2 barbarians
                        // with 1 skill gives 70 * 6 / 4 = 105, capped by the roll.
                        int hitchance = Mathf.Min(Random.Range(80, 90), Mathf.RoundToInt(70.0f * ((1.0f * (soldiers + cannons) * skillPoints) / (enemyBarbarians * (barbarianSkillPoints + 1)))));
                        if (Random.Range(0, 100) < hitchance) {
                            barbarianWarHp -= attackPts;
                        } else {
                            // A miss costs the player one pool point. The pool is only checked on
                            // the enemy's turn, so a miss that empties it costs a unit on the next
                            // round.
                            warHp--;
                        }

                        // These rolls are independent of the main hit. Each cannon has a 10%
                        // chance of 5 damage and each tower below a 20% chance of 7. Example: 3
                        // cannons average 1.5 extra damage per player turn.
                        for (int i = 0; i < cannons; ++i) {
                            if (Random.Range(0, 100) < 10) {
                                barbarianWarHp -= 5;
                            }
                        }


                        for (int i = 0; i < guardTowers; ++i) {
                            if (Random.Range(0, 100) < 20) {
                                barbarianWarHp -= 7;
                            }
                        }
                        // At most one barbarian dies per round, however far the pool fell below
                        // zero, and the pool refills to the count left. The kill is applied at
                        // once, and its message carries no callback.
                        if (barbarianWarHp <= 0) {
                            enemyBarbarians--;
                            barbarianWarHp = enemyBarbarians;
                        
                            if (Random.Range(0, 100) < 50) {
                                // Each kill has a 50% chance of adding 5 to 9 gold, which is paid
                                // only on victory.
                                warGoldLoot += Random.Range(5, 10);
                            }
                            messengerSystem.QueueDialogueConversation(messengerSystem.warBarbarianKilled, null, null, null);
                        }
                    }

                    warEnemyTurn = !warEnemyTurn;

                    // From the eleventh war tick on, every round that neither wins nor loses also
                    // destroys one building. The kind is chosen uniformly among those owned. A
                    // town costs 7 happiness, a forum 5 and any other building 3, with no floor.
                    if (warTicks > 10) {
                        if ((towns + houses + mines + farms + workshops + guardTowers + academies + barracks + forums) > 0) {
                            var rlist = new List<int>();
                            if (towns > 0) { rlist.Add(1); }
                            if (houses > 0) { rlist.Add(2); }
                            if (mines > 0) { rlist.Add(3); }
                            if (farms > 0) { rlist.Add(4); }
                            if (workshops > 0) { rlist.Add(5); }
                            if (guardTowers > 0) { rlist.Add(6); }
                            if (academies > 0) { rlist.Add(7); }
                            if (barracks > 0) { rlist.Add(8); }
                            if (forums > 0) { rlist.Add(9); }
                            int idx = rlist[Random.Range(0, rlist.Count)];
                            if (idx == 1) {
                                System.Action onAction = () => { towns--; happinessPoints -= 7; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostTown, null, null, onAction);
                            } else if (idx == 2) {
                                System.Action onAction = () => { houses--; happinessPoints -= 3; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostHouse, null, null, onAction);
                            } else if (idx == 3) {
                                System.Action onAction = () => { mines--; happinessPoints -= 3; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostMine, null, null, onAction);
                            } else if (idx == 4) {
                                System.Action onAction = () => { farms--; happinessPoints -= 3; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostFarm, null, null, onAction);
                            } else if (idx == 5) {
                                System.Action onAction = () => { workshops--; happinessPoints -= 3; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostWorkshop, null, null, onAction);
                            } else if (idx == 6) {
                                System.Action onAction = () => { guardTowers--; happinessPoints -= 3; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostGuardTower, null, null, onAction);
                            } else if (idx == 7) {
                                System.Action onAction = () => { academies--; happinessPoints -= 3; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostAcademy, null, null, onAction);
                            } else if (idx == 8) {
                                System.Action onAction = () => { barracks--; happinessPoints -= 3; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostBarracks, null, null, onAction);
                            } else if (idx == 9) {
                                System.Action onAction = () => { forums--; happinessPoints -= 5; };
                                messengerSystem.QueueDialogueConversation(messengerSystem.warLostForum, null, null, onAction);
                            }
                        }
                    }
                }
            } 
        } else {
            // Every peaceful frame rewrites the battle state, so a war starts from the army and
            // barbarian count of the last frame before inWar is set.
            warTickDelta = 0.0f;
            warEnemyTurn = true;
            warHp = soldiers + cannons;
            barbarianWarHp = enemyBarbarians;
            warTicks = 0;
            warGoldLoot = 0;
            civilianEconomyTickDelta += Time.deltaTime;
            if (civilianEconomyTickDelta >= civilianEconomyTickTime) {
                civilianEconomyTickDelta = 0.0f;

                // Income depends on happiness only through forums. For example, at 3 per town and 2
                // per forum, 2 towns, 1 forum and 4 happiness give 6 + 8 = 14.
                int toGain = civilianEconomyGoldCoinPerTown * towns + civilianEconomyGoldCoinPerForum * forums * happinessPoints;
                // Income goes to civilianGoldCoin, not goldCoin, and none accrues during war
                // because this branch is skipped.
                civilianGoldCoin += toGain;
                
            }

            barbarianGrowthTickDelta += Time.deltaTime;
            // Each town shortens the growth interval by 4 seconds. Example: 60 with 5 towns gives
            // 40; at zero or less, growth happens on every peaceful frame.
            if (barbarianGrowthTickDelta >= (barbarianGrowthTickTime - 4 * towns)) {
                barbarianGrowthTickDelta = 0.0f;

                // The int overload of Random.Range excludes the upper bound, so c is always 1 and
                // each growth tick adds exactly one barbarian.
                for (int i = 0, c = Random.Range(1, 2); i < c; ++i) {
                    CreateBarbarian();
                }

                // A war can start only above 5 barbarians per town plus 5. Above 15 it is certain;
                // otherwise the chance is 10% per growth tick. With 2 or more towns the first bar
                // already exceeds 15, so crossing it always starts a war.
                if (enemyBarbarians > 5 * (1 + towns)) {
                    if (Random.Range(0, 100) < 10 || enemyBarbarians > 15) {
                        var args = new object[] { enemyBarbarians };
                        System.Action onAction = () => { inWar = true; };
                        messengerSystem.QueueDialogueConversation(messengerSystem.warBegin, new List<object>(args), null, onAction);
                        // The warning text is shown at once, while inWar is set only by the
                        // callback.
                        userInterfaceSystem.underAttackText.gameObject.SetActive(true);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Covers every ResourceType except None, and PopSpace is computed rather than stored. Any
    /// other value logs an error and returns 0, which a caller cannot tell apart from a real zero
    /// balance.
    /// </summary>
    public int GetBalanceByType(ResourceType resourceType) {
        if (resourceType == ResourceType.Food) {
            return food;
        } else if (resourceType == ResourceType.Timber) {
            return timber;
        } else if (resourceType == ResourceType.Iron) {
            return iron;
        } else if (resourceType == ResourceType.GoldCoin) {
            return goldCoin;
        } else if (resourceType == ResourceType.AttackPoint) {
            return attackPoints;
        } else if (resourceType == ResourceType.DefencePoint) {
            return defencePoints;
        } else if (resourceType == ResourceType.SkillPoint) {
            return skillPoints;
        } else if (resourceType == ResourceType.TradePoint) {
            return tradePoints;
        } else if (resourceType == ResourceType.ResearchPoint) {
            return researchPoints;
        } else if (resourceType == ResourceType.WorkshopPoint) {
            return workshopPoints;
        } else if (resourceType == ResourceType.FarmingPoint) {
            return farmingPoints;
        } else if (resourceType == ResourceType.MiningPoint) {
            return miningPoints;
        } else if (resourceType == ResourceType.TrainingPoint) {
            return trainingPoints;
        } else if (resourceType == ResourceType.HappinessPoint) {
            return happinessPoints;
        } else if (resourceType == ResourceType.ConstructionPoint) {
            return constructionPoints;
        } else if (resourceType == ResourceType.Worker) {
            return workers;
        } else if (resourceType == ResourceType.Soldier) {
            return soldiers;
        } else if (resourceType == ResourceType.Cannon) {
            return cannons;
        } else if (resourceType == ResourceType.PopSpace) {
            return popSpace;
        } else if (resourceType == ResourceType.Town) {
            return towns;
        } else if (resourceType == ResourceType.House) {
            return houses;
        } else if (resourceType == ResourceType.Mine) {
            return mines;
        } else if (resourceType == ResourceType.Farm) {
            return farms;
        } else if (resourceType == ResourceType.Workshop) {
            return workshops;
        } else if (resourceType == ResourceType.GuardTower) {
            return guardTowers;
        } else if (resourceType == ResourceType.Academy) {
            return academies;
        } else if (resourceType == ResourceType.Barracks) {
            return barracks;
        } else if (resourceType == ResourceType.Forum) {
            return forums;
        }

        Debug.LogError("GetBalance: Could not find balance for type (" + resourceType + ")", this);
        return 0;
    }

    /// <summary>
    /// Only food, timber, iron, gold, workers, soldiers and cannons are writable. Point pools,
    /// buildings and PopSpace log an error and leave state unchanged. Values are stored as given,
    /// with no range check.
    /// </summary>
    public void SetBalanceByType(ResourceType resourceType, int value) {
        if (resourceType == ResourceType.Food) {
            food = value;
        } else if (resourceType == ResourceType.Timber) {
            timber = value;
        } else if (resourceType == ResourceType.Iron) {
            iron = value;
        } else if (resourceType == ResourceType.GoldCoin) {
            goldCoin = value;
        } else if (resourceType == ResourceType.Worker) {
            workers = value;
        } else if (resourceType == ResourceType.Soldier) {
            soldiers = value;
        } else if (resourceType == ResourceType.Cannon) {
            cannons = value;
        } else {
            Debug.LogError("SetBalance: Could not find balance for type (" + resourceType + ")", this);
        }
    }

    /// <summary>
    /// Eighteen types have a factory, and TradePoint maps to tradeRouteFactory. Every other type
    /// logs an error and returns null, so callers need to handle null.
    /// </summary>
    public ResourceFactory GetResourceFactoryByType(ResourceType resourceType) {
        if (resourceType == ResourceType.Food) {
            return foodFactory;
        } else if (resourceType == ResourceType.Timber) {
            return timberFactory;
        } else if (resourceType == ResourceType.Iron) {
            return ironFactory;
        } else if (resourceType == ResourceType.GoldCoin) {
            return goldCoinFactory;
        } else if (resourceType == ResourceType.Worker) {
            return workersFactory;
        } else if (resourceType == ResourceType.Soldier) {
            return soldiersFactory;
        } else if (resourceType == ResourceType.Cannon) {
            return cannonsFactory;
        } else if (resourceType == ResourceType.Town) {
            return townsFactory;
        } else if (resourceType == ResourceType.House) {
            return housesFactory;
        } else if (resourceType == ResourceType.Mine) {
            return minesFactory;
        } else if (resourceType == ResourceType.Farm) {
            return farmsFactory;
        } else if (resourceType == ResourceType.Workshop) {
            return workshopsFactory;
        } else if (resourceType == ResourceType.GuardTower) {
            return guardTowersFactory;
        } else if (resourceType == ResourceType.Academy) {
            return academiesFactory;
        } else if (resourceType == ResourceType.Barracks) {
            return barracksFactory;
        } else if (resourceType == ResourceType.Forum) {
            return forumsFactory;
        } else if (resourceType == ResourceType.TradePoint) {
            return tradeRouteFactory;
        } else if (resourceType == ResourceType.PopSpace) {
            return popSpaceFactory;
        }

        Debug.LogError("Could not find factory for type (" + resourceType + ")", this);
        return null;
    }

    /// <summary>
    /// Picks uniformly among attack, defence and skill, using only those above zero, and queues a
    /// one-point loss for it. If all three are zero, nothing happens.
    /// </summary>
    public void SoldierDied() {
        if (attackPoints + defencePoints + skillPoints > 0) {
            var rlist = new List<int>();
            if (attackPoints > 0) { rlist.Add(1); }
            if (defencePoints > 0) { rlist.Add(2); }
            if (skillPoints > 0) { rlist.Add(3); }
            int idx = rlist[Random.Range(0, rlist.Count)];
            if (idx == 1) {
                System.Action onAction = () => { attackPoints--; };
                messengerSystem.QueueDialogueConversation(messengerSystem.soldierDiedAttackPoints, null, null, onAction);
            } else if (idx == 2) {
                System.Action onAction = () => { defencePoints--; };
                messengerSystem.QueueDialogueConversation(messengerSystem.soldierDiedDefencePoints, null, null, onAction);
            } else if (idx == 3) {
                System.Action onAction = () => { skillPoints--; };
                messengerSystem.QueueDialogueConversation(messengerSystem.soldierDiedSkillPoints, null, null, onAction);
            }
        }
    }

    /// <summary>
    /// Adds one barbarian and one point to a shared barbarian stat, each stat with equal odds.
    /// Killing a barbarian lowers only the count, so these stats keep growing across wars.
    /// </summary>
    public void CreateBarbarian() {
        enemyBarbarians++;
        var rlist = new List<int>();
        rlist.Add(1);
        rlist.Add(2);
        rlist.Add(3);
        int idx = rlist[Random.Range(0, rlist.Count)];
        if (idx == 1) {
            barbarianAttackPoints++;
        } else if (idx == 2) {
            barbarianDefencePoints++;
        } else {
            barbarianSkillPoints++;
        }
    }

}
