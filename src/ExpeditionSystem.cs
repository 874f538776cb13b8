/*
 * Runs timed expeditions. A caller checks a type with IsMeetExpeditionRequirements and starts it
 * with CreateExpedition. CreateExpedition picks the inspector-configured ExpeditionFactory for
 * that type, takes units and resources from the EconomySystem, records them on a new Expedition
 * subclass and asks the user interface for a task block. Update advances every active expedition
 * once per tickTime seconds by a speed built from its factory's tick rules. When an expedition's
 * progress reaches the factory's tickTime, its Finish override rolls an outcome and queues
 * dialogue on the MessengerSystem, with the economy changes and returning units held in callbacks
 * passed along with that dialogue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene component that owns the running expeditions and one factory per type. The three system
/// references must be assigned before CreateExpedition or Update run, because both use them
/// directly.
/// </summary>
public class ExpeditionSystem : MonoBehaviour {
    /// <summary>
    /// None has no factory, so IsMeetExpeditionRequirements logs an error and returns false for it,
    /// and CreateExpedition stops before building anything.
    /// </summary>
    public enum ExpeditionType {
        None,
        Scout,
        Trade,
        Training,
        Tax,
        BuildCannon,
        Recruit,
        Research,
        Farming,
        Mining,
        BuildTown,
        BuildHouse,
        BuildMine,
        BuildFarm,
        BuildWorkshop,
        BuildGuardTower,
        BuildAcademy,
        BuildBarracks,
        BuildForum
    }

    /// <summary>
    /// Inspector-edited template for one expedition type: its costs, which unit kinds it takes, the
    /// progress total it needs, and the rules that set its progress per tick. Each Expedition holds
    /// a reference to its factory rather than copies of these values.
    /// </summary>
    [Serializable]
    public class ExpeditionFactory {
        /// <summary>
        /// One cost entry. IsMeetExpeditionRequirements requires the economy balance of
        /// resourceType to be at least quantity for every entry, Worker, Soldier and Cannon entries
        /// included. CreateExpedition skips those three types when deducting.
        /// </summary>
        [Serializable]
        public class ResourceMatrix {
            public EconomySystem.ResourceType resourceType;
            [Tooltip("Used as a minimum for adjustable quantity (worker/soldier/cannon)")]
            public int quantity;
            /// <summary>
            /// The GoldCoin and PopSpace side effects in CreateExpedition still apply to an entry
            /// with this flag set.
            /// </summary>
            [Tooltip("Will not deplete resource from economy, such as a building")]
            public bool isBuilding;
        }

        /// <summary>
        /// One term of an expedition's per-tick speed: a count times multiplier, rounded to the
        /// nearest integer and added to the base speed.
        /// </summary>
        [Serializable]
        public class TickMatrix {
            public EconomySystem.ResourceType resourceType;
            /// <summary>
            /// True reads the count from the economy's live balance of resourceType. False reads it
            /// from the expedition itself: its worker, soldier or cannon count, or else the
            /// quantity of the matching cost entry, or zero.
            /// </summary>
            public bool economyBased = true;
            /// <summary>
            /// A negative multiplier lowers the speed, but Update never lets the total fall below
            /// baseTickSpeed.
            /// </summary>
            public float multiplier;
        }

        public ExpeditionType expeditionType;
        public string commandName;
        public string taskName;
        [TextArea]
        public string description;
        /// <summary>
        /// Progress total an expedition must reach to finish, in the same units as the per-tick
        /// speed, not seconds.
        /// </summary>
        public int tickTime;
        /// <summary>
        /// Starting value and lower bound of the progress added to an expedition on each tick.
        /// </summary>
        public int baseTickSpeed;
        public List<ResourceMatrix> resourceCosts;
        /// <summary>
        /// When set, the requested worker count is checked against and taken out of the economy;
        /// soldiers and cannons work the same way.
        /// </summary>
        public bool workers;
        public bool soldiers;
        public bool cannons;
        public Sprite iconSprite;
        public List<TickMatrix> tickSpeeds;
    }

    /// <summary>
    /// One running expedition. Subclasses override Finish to decide the outcome, reading the system
    /// references and unit counts that CreateExpedition assigns before the expedition is ever
    /// ticked.
    /// </summary>
    public class Expedition {
        public ExpeditionFactory factory;
        public EconomySystem economySystem;
        public UserInterfaceSystem userInterfaceSystem;
        public MessengerSystem messengerSystem;
        /// <summary>
        /// Accumulated progress, compared with factory.tickTime in Update; separate from
        /// ExpeditionSystem's seconds counter of the same name.
        /// </summary>
        public int tickDelta = 0;
        /// <summary>
        /// Counts as requested by the caller, stored even when the factory flag for that unit kind
        /// is off and nothing was deducted.
        /// </summary>
        public int workers;
        public int soldiers;
        public int cannons;

        /// <summary>
        /// The base version does nothing, so an expedition without an override is removed with no
        /// result.
        /// </summary>
        public virtual void Finish() {}
    }

    public EconomySystem economySystem;
    public UserInterfaceSystem userInterfaceSystem;
    public MessengerSystem messengerSystem;
    /// <summary>
    /// Seconds of unpaused time between expedition ticks.
    /// </summary>
    public float tickTime;
    /// <summary>
    /// Seconds gathered toward the next tick; reset to zero rather than reduced, so any overshoot
    /// past tickTime is dropped.
    /// </summary>
    private float tickDelta;

    /// <summary>
    /// Active expeditions in start order; Update removes finished ones in place while iterating.
    /// </summary>
    private List<Expedition> expeditions = new List<Expedition>();

    /// <summary>
    /// One factory per ExpeditionType except None. The type-to-field mapping is repeated in
    /// IsMeetExpeditionRequirements and CreateExpedition, so a new type needs a branch in both.
    /// </summary>
    [Header("Factory")]
    public ExpeditionFactory scout;
    public ExpeditionFactory trade;
    public ExpeditionFactory training;
    public ExpeditionFactory tax;
    public ExpeditionFactory buildCannon;
    public ExpeditionFactory recruit;
    public ExpeditionFactory research;
    public ExpeditionFactory farming;
    public ExpeditionFactory mining;
    public ExpeditionFactory buildTown;
    public ExpeditionFactory buildHouse;
    public ExpeditionFactory buildMine;
    public ExpeditionFactory buildFarm;
    public ExpeditionFactory buildWorkshop;
    public ExpeditionFactory buildGuardtower;
    public ExpeditionFactory buildAcademy;
    public ExpeditionFactory buildBarracks;
    public ExpeditionFactory buildForum;

    /// <summary>
    /// Returns true only if the economy holds at least the requested count for each unit kind the
    /// factory uses, and at least quantity of every listed cost. Requested counts for unit kinds
    /// the factory does not use are ignored. Example: for a factory using workers, with 3 workers
    /// available, a request for 4 workers fails whatever else is met.
    /// </summary>
    public bool IsMeetExpeditionRequirements(ExpeditionType expeditionType, int workers, int soldiers, int cannons) {
        ExpeditionFactory factory = null;
        if (expeditionType == ExpeditionType.Scout) {
            factory = scout;
        } else if (expeditionType == ExpeditionType.Trade) {
            factory = trade;
        } else if (expeditionType == ExpeditionType.Training) {
            factory = training;
        } else if (expeditionType == ExpeditionType.Tax) {
            factory = tax;
        } else if (expeditionType == ExpeditionType.BuildCannon) {
            factory = buildCannon;
        } else if (expeditionType == ExpeditionType.Recruit) {
            factory = recruit;
        } else if (expeditionType == ExpeditionType.Research) {
            factory = research;
        } else if (expeditionType == ExpeditionType.Farming) {
            factory = farming;
        } else if (expeditionType == ExpeditionType.Mining) {
            factory = mining;
        } else if (expeditionType == ExpeditionType.BuildTown) {
            factory = buildTown;
        } else if (expeditionType == ExpeditionType.BuildHouse) {
            factory = buildHouse;
        } else if (expeditionType == ExpeditionType.BuildMine) {
            factory = buildMine;
        } else if (expeditionType == ExpeditionType.BuildFarm) {
            factory = buildFarm;
        } else if (expeditionType == ExpeditionType.BuildWorkshop) {
            factory = buildWorkshop;
        } else if (expeditionType == ExpeditionType.BuildGuardTower) {
            factory = buildGuardtower;
        } else if (expeditionType == ExpeditionType.BuildAcademy) {
            factory = buildAcademy;
        } else if (expeditionType == ExpeditionType.BuildBarracks) {
            factory = buildBarracks;
        } else if (expeditionType == ExpeditionType.BuildForum) {
            factory = buildForum;
        }
        // Each check returns false as soon as it fails, without looking at the rest.
        if (factory != null) {
            if (factory.workers && economySystem.workers < workers) {
                return false;
            }
            if (factory.soldiers && economySystem.soldiers < soldiers) {
                return false;
            }
            if (factory.cannons && economySystem.cannons < cannons) {
                return false;
            }
            foreach (ExpeditionFactory.ResourceMatrix resourceCost in factory.resourceCosts) {
                int balance = economySystem.GetBalanceByType(resourceCost.resourceType);
                if (balance < resourceCost.quantity) {
                    return false;
                }
            }
            return true;
        }
        // Reached for None, the one enum value without a branch above.
        Debug.LogError("Could not find factory for type (" + expeditionType + ")");
        return false;
    }

    /// <summary>
    /// Starts an expedition after re-checking requirements; if they fail, it logs an error and
    /// changes nothing. Otherwise it builds the matching subclass, wires in the shared systems,
    /// moves requested units out of the economy into unitsInExpedition, pays the other costs, and
    /// hands the expedition to the user interface. All building types share
    /// BuildStructureExpedition and differ only by factory.
    /// </summary>
    public void CreateExpedition(ExpeditionType expeditionType, int workers, int soldiers, int cannons) {
        if (!IsMeetExpeditionRequirements(expeditionType, workers, soldiers, cannons)) {
            Debug.LogError("Trying to create expedition without meeting requirements", this);
            return;
        }

        Expedition expedition = null;
        if (expeditionType == ExpeditionType.Scout) {
            expedition = new ScoutExpedition();
            expedition.factory = scout;
        } else if (expeditionType == ExpeditionType.Trade) {
            expedition = new TradeExpedition();
            expedition.factory = trade;
        } else if (expeditionType == ExpeditionType.Training) {
            expedition = new TrainingExpedition();
            expedition.factory = training;
        } else if (expeditionType == ExpeditionType.Tax) {
            expedition = new TaxExpedition();
            expedition.factory = tax;
        } else if (expeditionType == ExpeditionType.BuildCannon) {
            expedition = new BuildCannonExpedition();
            expedition.factory = buildCannon;
        } else if (expeditionType == ExpeditionType.Recruit) {
            expedition = new RecruitExpedition();
            expedition.factory = recruit;
        } else if (expeditionType == ExpeditionType.Research) {
            expedition = new ResearchExpedition();
            expedition.factory = research;
        } else if (expeditionType == ExpeditionType.Farming) {
            expedition = new FarmingExpedition();
            expedition.factory = farming;
        } else if (expeditionType == ExpeditionType.Mining) {
            expedition = new MiningExpedition();
            expedition.factory = mining;
        } else if (expeditionType == ExpeditionType.BuildTown) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildTown;
        } else if (expeditionType == ExpeditionType.BuildHouse) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildHouse;
        } else if (expeditionType == ExpeditionType.BuildMine) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildMine;
        } else if (expeditionType == ExpeditionType.BuildFarm) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildFarm;
        } else if (expeditionType == ExpeditionType.BuildWorkshop) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildWorkshop;
        } else if (expeditionType == ExpeditionType.BuildGuardTower) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildGuardtower;
        } else if (expeditionType == ExpeditionType.BuildAcademy) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildAcademy;
        } else if (expeditionType == ExpeditionType.BuildBarracks) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildBarracks;
        } else if (expeditionType == ExpeditionType.BuildForum) {
            expedition = new BuildStructureExpedition();
            expedition.factory = buildForum;
        }
        // Every type that passes the requirement check has a branch above, so an expedition exists
        // whenever this point is reached.
        if (expedition != null) {
            expeditions.Add(expedition);
            expedition.economySystem = economySystem;
            expedition.userInterfaceSystem = userInterfaceSystem;
            expedition.messengerSystem = messengerSystem;
            expedition.workers = workers;
            expedition.soldiers = soldiers;
            expedition.cannons = cannons;

            // Cannons leave the economy but are not added to unitsInExpedition; the Finish
            // callbacks subtract only workers and soldiers from that count.
            if (expedition.factory.workers) {
                economySystem.workers -= workers;
                economySystem.unitsInExpedition += workers;
            }
            if (expedition.factory.soldiers) {
                economySystem.soldiers -= soldiers;
                economySystem.unitsInExpedition += soldiers;
            }
            if (expedition.factory.cannons) {
                economySystem.cannons -= cannons;
            }

            // Unit-type entries served only as minimum checks, and the chosen unit counts were
            // already taken above, so these entries are skipped here to avoid a second deduction.
            foreach (ExpeditionFactory.ResourceMatrix resourceCost in expedition.factory.resourceCosts) {
                if (resourceCost.resourceType == EconomySystem.ResourceType.Worker || resourceCost.resourceType == EconomySystem.ResourceType.Soldier || resourceCost.resourceType == EconomySystem.ResourceType.Cannon) {
                    continue;
                }
                if (!resourceCost.isBuilding) { // Building is included in requirements, but not subtracted from economy
                    int balance = economySystem.GetBalanceByType(resourceCost.resourceType);
                    economySystem.SetBalanceByType(resourceCost.resourceType, balance - resourceCost.quantity);
                }
                // Gold paid for an expedition is added to civilianGoldCoin, including for entries
                // marked isBuilding, which were not deducted.
                if (resourceCost.resourceType == EconomySystem.ResourceType.GoldCoin) {
                    economySystem.civilianGoldCoin += resourceCost.quantity;
                }
                // A PopSpace cost counts as units in expedition, so it occupies that much space
                // until some Finish callback lowers unitsInExpedition.
                if (resourceCost.resourceType == EconomySystem.ResourceType.PopSpace) {
                    economySystem.unitsInExpedition += resourceCost.quantity;
                }
            }

            // The task block is created only after all deductions, so the interface sees the
            // economy as already paid.
            userInterfaceSystem.CreateTaskBlock(expedition);
        }
    }

    /// <summary>
    /// Drives all expeditions. On each tick an expedition's speed is baseTickSpeed plus the rounded
    /// term of each TickMatrix, then raised to at least baseTickSpeed. Example: base 1 and one rule
    /// counting the expedition's 4 workers at multiplier 0.6 give round(2.4) = 2, so speed is 3.
    /// With a factory tickTime of 9, the expedition finishes on its third tick.
    /// </summary>
    private void Update() {
        // While any of these hold, the seconds counter does not advance, so pauses do not bring
        // the next tick closer.
        if (economySystem.gameOver || messengerSystem.inConversation || userInterfaceSystem.inCommandWindow) {
            return;
        }

        tickDelta += Time.deltaTime;
        // At most one tick runs per frame however long the frame was, since the counter is zeroed
        // rather than reduced.
        if (tickDelta >= tickTime) {
            tickDelta = 0f;

            for (int i = 0; i < expeditions.Count; i++) {
                Expedition expedition = expeditions[i];
                // During war each tick sets every expedition's progress back to zero, so
                // expeditions restart from nothing once war ends.
                if (economySystem.inWar) {
                    expedition.tickDelta = 0;
                } else {
                    int speed = expedition.factory.baseTickSpeed;
                    foreach (ExpeditionFactory.TickMatrix tickSpeed in expedition.factory.tickSpeeds) {
                        float count = 0;
                        if (tickSpeed.economyBased) {
                            // Reads the balance on every tick, so economy changes during an
                            // expedition change its speed.
                            count = economySystem.GetBalanceByType(tickSpeed.resourceType);
                        } else {
                            count = 0;
                            if (tickSpeed.resourceType == EconomySystem.ResourceType.Worker) {
                                count = expedition.workers;
                            } else if (tickSpeed.resourceType == EconomySystem.ResourceType.Soldier) {
                                count = expedition.soldiers;
                            } else if (tickSpeed.resourceType == EconomySystem.ResourceType.Cannon) {
                                count = expedition.cannons;
                            } else {
                                // Other types take the quantity of the first cost entry of that
                                // type, or zero if the factory lists none.
                                foreach (ExpeditionFactory.ResourceMatrix resourceCost in expedition.factory.resourceCosts) {
                                    if (resourceCost.resourceType == tickSpeed.resourceType) {
                                        count = resourceCost.quantity;
                                        break;
                                    }
                                }
                            }
                        }
                        // Rounding is per rule: two rules each giving 0.4 add nothing, while one
                        // rule giving 0.8 adds 1.
                        int change = Mathf.RoundToInt(count * tickSpeed.multiplier);
                        speed += change;
                    }
                    // Example: base 2 and one rule giving -5 sum to -3, which is raised back to 2.
                    speed = Mathf.Max(expedition.factory.baseTickSpeed, speed);
                    expedition.tickDelta += speed;
                    // Finish only queues dialogue; units and rewards reach the economy later, when
                    // the MessengerSystem invokes the callbacks.
                    if (expedition.tickDelta >= expedition.factory.tickTime) {
                        expedition.Finish();
                        userInterfaceSystem.RemoveTaskBlock(expedition);
                        // Removing at i and stepping i back makes the next pass visit the element
                        // that shifted into this slot.
                        expeditions.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    }

}

/// <summary>
/// Rolls one of five outcomes. Each else-if makes a fresh roll, so the chances are conditional: 5%
/// enemy study, 15% of the rest for a trade route (about 14% overall), 30% of what remains for new
/// land (about 24%), then a combat chance that shrinks with the force sent, and otherwise found
/// resources. Every branch except the ambush returns the whole force in a callback.
/// </summary>
public class ScoutExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        if (UnityEngine.Random.Range(0, 100) < 5) { // Enemy Study
            // Unity's integer Range excludes its upper bound, so this is 1 or 2 points.
            int skillPoints = UnityEngine.Random.Range(1, 3);
            List<object> args = new List<object>{skillPoints};
            Action callback = () => {
                economySystem.skillPoints += skillPoints;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
                economySystem.soldiers += soldiers;
                economySystem.unitsInExpedition -= soldiers;
                economySystem.cannons += cannons;
            };
            // Skill points and returning units are both applied only inside the callback.
            messengerSystem.QueueDialogueConversation(messengerSystem.scoutEnemyStudy, args, null, callback);
        } else if (UnityEngine.Random.Range(0, 100) < 15) { // Find Trade Route
            Action callback = () => {
                economySystem.tradePoints++;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
                economySystem.soldiers += soldiers;
                economySystem.unitsInExpedition -= soldiers;
                economySystem.cannons += cannons;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.scoutTradeRoute, null, null, callback);
        } else if (UnityEngine.Random.Range(0, 100) < 30) { // Found New Land
            // The two actions are passed together as a list instead of a single final callback.
            // Both end the current conversation and return all units; the first also opens the
            // command window.
            Action callback1 = () => {
                messengerSystem.EndCurrentConversation();
                userInterfaceSystem.ToggleCommandWindow(true);
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
                economySystem.soldiers += soldiers;
                economySystem.unitsInExpedition -= soldiers;
                economySystem.cannons += cannons;
            };
            Action callback2 = () => {
                messengerSystem.EndCurrentConversation();
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
                economySystem.soldiers += soldiers;
                economySystem.unitsInExpedition -= soldiers;
                economySystem.cannons += cannons;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.scoutNewLand, null, new List<Action>{callback1, callback2}, null);
        } else if (UnityEngine.Random.Range(0, 100) < 40 - 2 * soldiers - 3 * cannons) { // Fight Barbarians
            // Enemy strength 3..9, which also becomes the number of barbarians created if none are
            // defeated.
            int foreignerStrength = UnityEngine.Random.Range(3, 10);
            // The force score is soldiers plus 1.5 per cannon, divided by enemy strength; at 1.75
            // or more the barbarians back down and nobody is lost. Example: 6 soldiers and 2
            // cannons score 9, enough against strength 5 (1.8) but not against strength 6 (1.5).
            if ((soldiers + cannons * 1.5f) / foreignerStrength >= 1.75f) {
                Action callback = () => {
                    economySystem.workers += workers;
                    economySystem.unitsInExpedition -= workers;
                    economySystem.soldiers += soldiers;
                    economySystem.unitsInExpedition -= soldiers;
                    economySystem.cannons += cannons;
                };
                messengerSystem.QueueDialogueConversation(messengerSystem.scoutBarbarianShowdown, null, null, callback);
            } else {
                // The underscore copies track survivors and remaining enemy strength. The fields
                // keep the starting counts for the loss reports and for unitsInExpedition.
                int _foreignerStrength = foreignerStrength;
                int _soldiers = soldiers;
                int _cannons = cannons;
                int _workers = workers;
                // Each round the force lands at most one hit: workers 1%, then cannons 10% (always
                // removing 2, as Range(2,3) returns 2), then soldiers 80%. Then, with 35% chance,
                // the enemy strikes. While soldiers or cannons remain, it takes a cannon at 10% or
                // else a soldier at 35%; otherwise it takes a worker. The fight runs until one
                // side is at zero.
                while (_soldiers + _cannons + _workers > 0 && _foreignerStrength > 0) {
                    if (_workers > 0 && UnityEngine.Random.Range(0, 100) < 1) {
                        _foreignerStrength = Mathf.Max(0, _foreignerStrength - 1);
                    } else if (_cannons > 0 && UnityEngine.Random.Range(0, 100) < 10) {
                        _foreignerStrength = Mathf.Max(0, _foreignerStrength - UnityEngine.Random.Range(2,3));
                    } else if (_soldiers > 0 && UnityEngine.Random.Range(0, 100) < 80) {
                        _foreignerStrength = Mathf.Max(0, _foreignerStrength - 1);
                    }
                    if (_foreignerStrength > 0 && UnityEngine.Random.Range(0, 100) < 35) {
                        if (_soldiers + _cannons > 0) {
                            if (UnityEngine.Random.Range(0, 100) < 10) {
                                _cannons = Mathf.Max(0, _cannons - 1);
                            } else if (UnityEngine.Random.Range(0, 100) < 35) {
                                _soldiers = Mathf.Max(0, _soldiers - 1);
                            }
                        } else {
                            _workers = Mathf.Max(0, _workers - 1);
                        }
                    }
                }
                // The message gets the starting enemy strength, not what remains.
                List<object> args = new List<object>{foreignerStrength};

                // The economy gets back only survivors, but unitsInExpedition drops by the full
                // starting worker and soldier counts. Any strength left spawns that many
                // barbarians.
                Action callback = () => {
                    economySystem.workers += _workers;
                    economySystem.unitsInExpedition -= workers;
                    economySystem.soldiers += _soldiers;
                    economySystem.unitsInExpedition -= soldiers;
                    economySystem.cannons += _cannons;
                    for (int i = 0; i < _foreignerStrength; i++) {
                        economySystem.CreateBarbarian();
                    }
                };
                // These conversations are queued in order: ambush, then worker, soldier and cannon
                // reports, then any loot.
                messengerSystem.QueueDialogueConversation(messengerSystem.scoutBarbarianAmbush, args, null, callback);
                // Example: 4 workers sent with 1 surviving reports 3 lost and 1 survived.
                if (workers > 0) {
                    int lost = workers - _workers;
                    List<object> loseWorkerMessengerArgs = new List<object>{lost,_workers};
                    messengerSystem.QueueDialogueConversation(messengerSystem.lostSurvivedWorkers, loseWorkerMessengerArgs, null, null);
                }
                if (soldiers > 0) {
                    int lost = soldiers - _soldiers;
                    List<object> loseSoldierMessengerArgs = new List<object>{lost,_soldiers};
                    messengerSystem.QueueDialogueConversation(messengerSystem.lostSurvivedSoldiers, loseSoldierMessengerArgs, null, null);
                    // SoldierDied runs immediately once per lost soldier, before the queued
                    // callback has returned the survivors.
                    for (int i = 0; i < lost; i++) {
                        economySystem.SoldierDied();
                    }
                }
                if (cannons > 0) {
                    int lost = cannons - _cannons;
                    List<object> loseCannonMessengerArgs = new List<object>{lost,_cannons};
                    messengerSystem.QueueDialogueConversation(messengerSystem.lostSurvivedCannons, loseCannonMessengerArgs, null, null);
                }
                // Loot follows only a win with a soldier or worker alive. Each point of starting
                // strength has a 50% chance to add 5..9 gold, so strength 6 yields 0 to 54.
                if (_soldiers + _workers > 0 && _foreignerStrength <= 0) { // Barbarians slain
                    int goldLoot = 0;
                    for (int i = 0; i < foreignerStrength; i++) {
                        if (UnityEngine.Random.Range(0, 100) < 50) {
                            goldLoot += UnityEngine.Random.Range(5, 10);
                        }
                    }
                    if (goldLoot > 0) {
                        List<object> args1 = new List<object>{goldLoot};
                        Action callback1 = () => {
                            economySystem.goldCoin += goldLoot;
                        };
                        messengerSystem.QueueDialogueConversation(messengerSystem.goldLoot, args1, null, callback1);
                    }
                }
            }
        } else { // Found Natural Resources
            // Food 100..119 and timber 50..79, as the integer upper bounds are exclusive.
            int food = UnityEngine.Random.Range(100, 120);
            int timber = UnityEngine.Random.Range(50, 80);
            List<object> args = new List<object>{food,timber};
            Action callback = () => {
                economySystem.food += food;
                economySystem.timber += timber;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
                economySystem.soldiers += soldiers;
                economySystem.unitsInExpedition -= soldiers;
                economySystem.cannons += cannons;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.scoutResource, args, null, callback);
        }
    }
}

/// <summary>
/// In 35% of runs there is a fight against strength 6..14 that cannot be avoided. Otherwise the
/// trade pays 50..55 gold and returns everyone. The fight uses the scout ambush rules, except the
/// enemy strikes with 40% chance per round.
/// </summary>
public class TradeExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        if (UnityEngine.Random.Range(0, 100) < 35) { // Fight Barbarians
            int foreignerStrength = UnityEngine.Random.Range(6, 15);
            int _foreignerStrength = foreignerStrength;
            int _soldiers = soldiers;
            int _cannons = cannons;
            int _workers = workers;
            while (_soldiers + _cannons + _workers > 0 && _foreignerStrength > 0) {
                if (_workers > 0 && UnityEngine.Random.Range(0, 100) < 1) {
                    _foreignerStrength = Mathf.Max(0, _foreignerStrength - 1);
                } else if (_cannons > 0 && UnityEngine.Random.Range(0, 100) < 10) {
                    _foreignerStrength = Mathf.Max(0, _foreignerStrength - UnityEngine.Random.Range(2,3));
                } else if (_soldiers > 0 && UnityEngine.Random.Range(0, 100) < 80) {
                    _foreignerStrength = Mathf.Max(0, _foreignerStrength - 1);
                }
                if (_foreignerStrength > 0 && UnityEngine.Random.Range(0, 100) < 40) {
                    if (_soldiers + _cannons > 0) {
                        if (UnityEngine.Random.Range(0, 100) < 10) {
                            _cannons = Mathf.Max(0, _cannons - 1);
                        } else if (UnityEngine.Random.Range(0, 100) < 35) {
                            _soldiers = Mathf.Max(0, _soldiers - 1);
                        }
                    } else {
                        _workers = Mathf.Max(0, _workers - 1);
                    }
                }
            }

            // If any worker survives, 75% of the Iron cost entry comes back, rounded down; a cost
            // of 30 returns 22. With no Iron entry, nothing returns.
            int ironReturned = 0;
            if (_workers > 0) {
                foreach (ExpeditionSystem.ExpeditionFactory.ResourceMatrix resourceCost in factory.resourceCosts) {
                    if (resourceCost.resourceType == EconomySystem.ResourceType.Iron) {
                        ironReturned = Mathf.FloorToInt(resourceCost.quantity * 0.75f);
                        break;
                    }
                }
            }

            // Survivors, returned iron and spawned barbarians all apply in this one callback,
            // under the same unitsInExpedition rule as the scout ambush.
            List<object> args = new List<object>{foreignerStrength};
            Action callback = () => {
                economySystem.workers += _workers;
                economySystem.unitsInExpedition -= workers;
                economySystem.soldiers += _soldiers;
                economySystem.unitsInExpedition -= soldiers;
                economySystem.cannons += _cannons;
                economySystem.iron += ironReturned;
                for (int i = 0; i < _foreignerStrength; i++) {
                    economySystem.CreateBarbarian();
                }
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.tradeBarbarianAmbush, args, null, callback);
            // The iron message follows the ambush dialogue, whose callback is what actually adds
            // the iron.
            if (ironReturned > 0) {
                List<object> ironMessengerArgs = new List<object>{ironReturned};
                messengerSystem.QueueDialogueConversation(messengerSystem.tradeReturnedIron, ironMessengerArgs, null, null);
            }
            if (workers > 0) {
                int lost = workers - _workers;
                List<object> loseWorkerMessengerArgs = new List<object>{lost,_workers};
                messengerSystem.QueueDialogueConversation(messengerSystem.lostSurvivedWorkers, loseWorkerMessengerArgs, null, null);
            }
            if (soldiers > 0) {
                int lost = soldiers - _soldiers;
                List<object> loseSoldierMessengerArgs = new List<object>{lost,_soldiers};
                messengerSystem.QueueDialogueConversation(messengerSystem.lostSurvivedSoldiers, loseSoldierMessengerArgs, null, null);
                for (int i = 0; i < lost; i++) {
                    economySystem.SoldierDied();
                }
            }
            if (cannons > 0) {
                int lost = cannons - _cannons;
                List<object> loseCannonMessengerArgs = new List<object>{lost,_cannons};
                messengerSystem.QueueDialogueConversation(messengerSystem.lostSurvivedCannons, loseCannonMessengerArgs, null, null);
            }
            if (_soldiers + _workers > 0 && _foreignerStrength <= 0) { // Barbarians slain
                int goldLoot = 0;
                for (int i = 0; i < foreignerStrength; i++) {
                    if (UnityEngine.Random.Range(0, 100) < 50) {
                        goldLoot += UnityEngine.Random.Range(5, 10);
                    }
                }
                if (goldLoot > 0) {
                    List<object> args1 = new List<object>{goldLoot};
                    Action callback1 = () => {
                        economySystem.goldCoin += goldLoot;
                    };
                    messengerSystem.QueueDialogueConversation(messengerSystem.goldLoot, args1, null, callback1);
                }
            }
        } else { // Profit!
            // Gold 50..55, added in the callback together with every unit sent.
            int gold = UnityEngine.Random.Range(50, 56);
            List<object> args = new List<object>{gold};
            Action callback = () => {
                economySystem.goldCoin += gold;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
                economySystem.soldiers += soldiers;
                economySystem.unitsInExpedition -= soldiers;
                economySystem.cannons += cannons;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.tradeSuccess, args, null, callback);
        }
    }
}

/// <summary>
/// Rolls separately for each soldier: 20% skill point, else 50% attack point, else defence point,
/// which is 20%, 40% and 40% overall. Each soldier gets its own conversation and comes back one at
/// a time through its callback; with no soldiers nothing is queued.
/// </summary>
public class TrainingExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        for (int i = 0; i < soldiers; i++) {
            if (UnityEngine.Random.Range(0, 100) < 20) { // Skill point successful
                Action callback = () => {
                    economySystem.skillPoints++;
                    economySystem.soldiers++;
                    economySystem.unitsInExpedition--;
                };
                messengerSystem.QueueDialogueConversation(messengerSystem.trainingSkill, null, null, callback);
            } else if (UnityEngine.Random.Range(0, 100) < 50) { // Attack point
                Action callback = () => {
                    economySystem.attackPoints++;
                    economySystem.soldiers++;
                    economySystem.unitsInExpedition--;
                };
                messengerSystem.QueueDialogueConversation(messengerSystem.trainingAttack, null, null, callback);
            } else { // Defence point
                Action callback = () => {
                    economySystem.defencePoints++;
                    economySystem.soldiers++;
                    economySystem.unitsInExpedition--;
                };
                messengerSystem.QueueDialogueConversation(messengerSystem.trainingDefence, null, null, callback);
            }
        }
    }
}

/// <summary>
/// Tax is 9 or 10 per town plus, for each town, 40..59 with 20% chance or 5..9 otherwise. Example
/// with 2 towns and a base roll of 10: 20 + 45 + 7 = 72. With no towns the total is zero, but the
/// callback still runs. The happiness cost of 5 and the returning workers both apply only in the
/// callback.
/// </summary>
public class TaxExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        // One base roll is multiplied by the town count, so every town pays the same base.
        int tax = UnityEngine.Random.Range(9, 11) * economySystem.towns;
        for (int i = 0; i < economySystem.towns; i++) {
            if (UnityEngine.Random.Range(0, 100) < 20) {
                tax += UnityEngine.Random.Range(40, 60);
            } else {
                tax += UnityEngine.Random.Range(5, 10);
            }
        }
        List<object> args = new List<object>{tax};
        Action callback = () => {
            economySystem.goldCoin += tax;
            economySystem.workers += workers;
            economySystem.unitsInExpedition -= workers;
            economySystem.happinessPoints -= 5;
        };
        messengerSystem.QueueDialogueConversation(messengerSystem.taxCollected, args, null, callback);
    }
}

/// <summary>
/// Adds one cannon however many workers were sent, and returns those workers in the same callback.
/// </summary>
public class BuildCannonExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        Action callback = () => {
            economySystem.cannons++;
            economySystem.workers += workers;
            economySystem.unitsInExpedition -= workers;
        };
        messengerSystem.QueueDialogueConversation(messengerSystem.builtCannon, null, null, callback);
    }
}

/// <summary>
/// Two actions are passed as a list: the first adds one worker, the second one soldier, and each
/// lowers unitsInExpedition by one after ending the conversation.
/// </summary>
public class RecruitExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        Action callback1 = () => {
            messengerSystem.EndCurrentConversation();
            economySystem.workers++;
            economySystem.unitsInExpedition--;
        };
        Action callback2 = () => {
            messengerSystem.EndCurrentConversation();
            economySystem.soldiers++;
            economySystem.unitsInExpedition--;
        };
        messengerSystem.QueueDialogueConversation(messengerSystem.recruitment, null, new List<Action>{callback1,callback2}, null);
    }
}

/// <summary>
/// Picks one of five outcomes with equal 20% chance; each grants one point of its research kind and
/// returns the workers.
/// </summary>
public class ResearchExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        List<int> researchOutcomes = new List<int>();
        researchOutcomes.Add(1);
        researchOutcomes.Add(2);
        researchOutcomes.Add(3);
        researchOutcomes.Add(4);
        researchOutcomes.Add(5);
        // Range's exclusive upper bound equals Count, so every index 0..4 can be drawn.
        int outcome = researchOutcomes[UnityEngine.Random.Range(0, researchOutcomes.Count)];

        if (outcome == 1) {
            Action callback = () => {
                economySystem.workshopPoints++;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.researchWorkshop, null, null, callback);
        } else if (outcome == 2) {
            Action callback = () => {
                economySystem.farmingPoints++;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.researchFarming, null, null, callback);
        } else if (outcome == 3) {
            Action callback = () => {
                economySystem.miningPoints++;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.researchMining, null, null, callback);
        } else if (outcome == 4) {
            Action callback = () => {
                economySystem.trainingPoints++;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.researchTraining, null, null, callback);
        } else if (outcome == 5) {
            Action callback = () => {
                economySystem.constructionPoints++;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            };
            messengerSystem.QueueDialogueConversation(messengerSystem.researchConstruction, null, null, callback);
        }
    }
}

/// <summary>
/// Yield starts at 25..29. Each farm then gets one 30% roll per happiness point, and each success
/// adds 5..9. Example: 2 farms and 3 happiness give 6 rolls. With no farms, or happiness at zero or
/// below, only the base is paid. Food and workers arrive through the callback.
/// </summary>
public class FarmingExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        int yield = UnityEngine.Random.Range(25, 30);
        for (int i = 0; i < economySystem.farms; i++) {
            for (int j = 0; j < economySystem.happinessPoints; j++) {
                if (UnityEngine.Random.Range(0, 100) < 30) {
                    yield += UnityEngine.Random.Range(5, 10);
                }
            }
        }
        List<object> args = new List<object>{yield};
        Action callback = () => {
            economySystem.food += yield;
            economySystem.workers += workers;
            economySystem.unitsInExpedition -= workers;
        };
        messengerSystem.QueueDialogueConversation(messengerSystem.farmingYield, args, null, callback);
    }
}

/// <summary>
/// Same formula as farming, driven by mines and paid in iron.
/// </summary>
public class MiningExpedition : ExpeditionSystem.Expedition {
    public override void Finish() {
        int yield = UnityEngine.Random.Range(25, 30);
        for (int i = 0; i < economySystem.mines; i++) {
            for (int j = 0; j < economySystem.happinessPoints; j++) {
                if (UnityEngine.Random.Range(0, 100) < 30) {
                    yield += UnityEngine.Random.Range(5, 10);
                }
            }
        }
        List<object> args = new List<object>{yield};
        Action callback = () => {
            economySystem.iron += yield;
            economySystem.workers += workers;
            economySystem.unitsInExpedition -= workers;
        };
        messengerSystem.QueueDialogueConversation(messengerSystem.miningYield, args, null, callback);
    }
}
