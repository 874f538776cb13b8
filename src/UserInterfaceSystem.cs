/*
 * Copies blockPrefab under the content transforms to build the resource, command and unit blocks
 * in Start, and in each Update refreshes their texts, the task fills, the send button and the
 * dialogue lines. Clicks arrive through onClick on buttons and through PointerClick entries that
 * AddClick adds to a block's EventTrigger. Choosing a command stores its factory and resets the
 * unit counts. Send passes only the flagged units to ExpeditionSystem.CreateExpedition and closes
 * the window. The public methods add and remove task blocks, open and close the dialogue, and show
 * the game over window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the resource panel, the command window, a task block per running expedition, the dialogue
/// window and the game over window. Every block is a copy of one block prefab.
/// </summary>
public class UserInterfaceSystem : MonoBehaviour {

    public EconomySystem economySystem;
    public ExpeditionSystem expeditionSystem;
    public MessengerSystem messengerSystem;

    public UI_Block blockPrefab;

    /// <summary>
    /// Set here only through ToggleCommandWindow, together with the window's active state.
    /// </summary>
    public bool inCommandWindow;

    [Header("Resources")]
    public Transform resourceContent;
    /// <summary>
    /// The order of this list is the order of the resource blocks. Update indexes resourceBlocks by
    /// the same position, so the list must not grow after Start.
    /// </summary>
    public List<EconomySystem.ResourceType> resourceTypes;

    [Header("Command Window")]
    public GameObject commandWindow;
    public Transform commandContent;
    public Text commandText;
    public Transform unitContent;
    public Button sendButton;

    [Header("Tasks")]
    public Transform taskContent;

    [Header("Dialogue Window")]
    public GameObject dialogueWindow;
    public Text speakerText;
    public Transform lineContent;
    public GameObject scrollIndicator;

    [Header("Warnings")]
    public Text underAttackText;
    public GameObject gameOverWindow;

    /// <summary>
    /// Index 0, 1 and 2 mean workers, soldiers and cannons in these arrays, in unitBlocks and
    /// unitCounts, and in IsUnitFlagged.
    /// </summary>
    static readonly string[] unitNames = { "Workers", "Soldiers", "Cannons" };
    static readonly EconomySystem.ResourceType[] unitTypes = { EconomySystem.ResourceType.Worker, EconomySystem.ResourceType.Soldier, EconomySystem.ResourceType.Cannon };

    List<UI_Block> resourceBlocks = new List<UI_Block>();
    /// <summary>
    /// Keyed by the expedition object. Dictionary.Add throws if the same expedition gets a second
    /// block, and RemoveTaskBlock throws for one that has none.
    /// </summary>
    Dictionary<ExpeditionSystem.Expedition, UI_Block> taskBlocks = new Dictionary<ExpeditionSystem.Expedition, UI_Block>();
    UI_Block[] unitBlocks = new UI_Block[3];
    int[] unitCounts = new int[3];
    /// <summary>
    /// Null until the first command is clicked. Until then Update skips the unit texts and the send
    /// check, so Send stays off.
    /// </summary>
    ExpeditionSystem.ExpeditionFactory selectedFactory;
    MessengerSystem.DialogueReader dialogueReader;
    List<UI_Block> lineBlocks = new List<UI_Block>();

    void Start() {
        foreach (EconomySystem.ResourceType resourceType in resourceTypes) {
            resourceBlocks.Add(CreateBlock(resourceContent, economySystem.GetResourceFactoryByType(resourceType).iconSprite));
        }

        // The order of this array is the order of the command list.
        ExpeditionSystem.ExpeditionFactory[] factories = {
            expeditionSystem.scout, expeditionSystem.trade, expeditionSystem.training, expeditionSystem.tax,
            expeditionSystem.buildCannon, expeditionSystem.recruit, expeditionSystem.research, expeditionSystem.farming,
            expeditionSystem.mining, expeditionSystem.buildTown, expeditionSystem.buildHouse, expeditionSystem.buildMine,
            expeditionSystem.buildFarm, expeditionSystem.buildWorkshop, expeditionSystem.buildGuardtower,
            expeditionSystem.buildAcademy, expeditionSystem.buildBarracks, expeditionSystem.buildForum
        };
        foreach (ExpeditionSystem.ExpeditionFactory factory in factories) {
            UI_Block block = CreateBlock(commandContent, factory.iconSprite);
            block.text.text = factory.commandName;
            // The foreach variable is a new one on each pass, so each block selects its own
            // factory.
            AddClick(block, () => { SelectCommand(factory); });
        }

        // A count starts at its unit's minimum and never goes below it.
        for (int i = 0; i < unitBlocks.Length; i++) {
            // A copy of i, because the listeners run later, when i would already be 3.
            int unit = i;
            unitBlocks[i] = CreateBlock(unitContent, null);
            // Hidden until a selected command flags this unit.
            unitBlocks[i].gameObject.SetActive(false);
            unitBlocks[i].plusButton.gameObject.SetActive(true);
            unitBlocks[i].minusButton.gameObject.SetActive(true);
            unitBlocks[i].plusButton.onClick.AddListener(() => { unitCounts[unit]++; });
            // With a minimum of 2 and a count of 2, minus leaves 2. Plus has no upper bound here;
            // IsMeetExpeditionRequirements decides whether the counts can be sent.
            unitBlocks[i].minusButton.onClick.AddListener(() => { unitCounts[unit] = Mathf.Max(GetMinimumUnits(unit), unitCounts[unit] - 1); });
        }
        sendButton.interactable = false;
        sendButton.onClick.AddListener(SendExpedition);
    }

    void Update() {
        for (int i = 0; i < resourceTypes.Count; i++) {
            resourceBlocks[i].text.text = economySystem.GetResourceFactoryByType(resourceTypes[i]).titleName + ": " + economySystem.GetBalanceByType(resourceTypes[i]);
        }

        foreach (KeyValuePair<ExpeditionSystem.Expedition, UI_Block> taskBlock in taskBlocks) {
            // With tickDelta 3 and tickTime 12 the fill is 0.25, drawn as "25%".
            taskBlock.Value.fillImage.fillAmount = (float)taskBlock.Key.tickDelta / taskBlock.Key.factory.tickTime;
        }

        if (selectedFactory != null) {
            for (int i = 0; i < unitBlocks.Length; i++) {
                unitBlocks[i].text.text = unitNames[i] + ": " + unitCounts[i];
            }
            // Checked on every frame, so the button follows both count clicks and changes in
            // balances.
            sendButton.interactable = expeditionSystem.IsMeetExpeditionRequirements(selectedFactory.expeditionType, GetSentUnits(0), GetSentUnits(1), GetSentUnits(2));
        }

        if (dialogueReader != null) {
            speakerText.text = dialogueReader.speakerName;
            // The reader's lines are only added to, or cleared for the next message.
            if (lineBlocks.Count > dialogueReader.lines.Count) {
                ClearLines();
            }
            for (int i = lineBlocks.Count; i < dialogueReader.lines.Count; i++) {
                MessengerSystem.DialogueReader.LineMatrix line = dialogueReader.lines[i];
                UI_Block block = CreateBlock(lineContent, null);
                if (line.callback != null) {
                    AddClick(block, () => { line.callback(); });
                }
                lineBlocks.Add(block);
            }
            // Every line's text is copied on each frame, so a change to an existing line's text is
            // shown.
            for (int i = 0; i < lineBlocks.Count; i++) {
                lineBlocks[i].text.text = dialogueReader.lines[i].text;
            }
            scrollIndicator.SetActive(dialogueReader.isEnded);
        }

        // The warning is shown by EconomySystem when war is declared, and hidden once the war and
        // its messages are over.
        if (!economySystem.inWar && !messengerSystem.inConversation) {
            underAttackText.gameObject.SetActive(false);
        }
    }

    public void ToggleCommandWindow(bool open) {
        inCommandWindow = open;
        commandWindow.SetActive(open);
    }

    public void GameOver() {
        gameOverWindow.SetActive(true);
    }

    public void CreateDialogue(MessengerSystem.DialogueReader reader) {
        dialogueReader = reader;
        // Blocks from an earlier reader are removed, so the line count starts again from 0 for the
        // new one.
        ClearLines();
        speakerText.text = "";
        scrollIndicator.SetActive(false);
        dialogueWindow.SetActive(true);
    }

    public void RemoveDialogue() {
        dialogueReader = null;
        ClearLines();
        dialogueWindow.SetActive(false);
    }

    public void CreateTaskBlock(ExpeditionSystem.Expedition expedition) {
        UI_Block block = CreateBlock(taskContent, expedition.factory.iconSprite);
        block.text.text = expedition.factory.taskName;
        block.fillImage.fillAmount = 0.0f;
        taskBlocks.Add(expedition, block);
    }

    public void RemoveTaskBlock(ExpeditionSystem.Expedition expedition) {
        // The block's object must be destroyed before its entry is removed, because the lookup
        // needs the entry.
        Destroy(taskBlocks[expedition].gameObject);
        taskBlocks.Remove(expedition);
    }

    void SelectCommand(ExpeditionSystem.ExpeditionFactory factory) {
        selectedFactory = factory;
        commandText.text = factory.commandName + "\n" + factory.description;
        for (int i = 0; i < unitBlocks.Length; i++) {
            // Counts restart at each unit's minimum whenever a command is picked, even the same
            // one again.
            unitCounts[i] = GetMinimumUnits(i);
            unitBlocks[i].gameObject.SetActive(IsUnitFlagged(i));
        }
    }

    /// <summary>
    /// A unit's minimum is its quantity in the selected command's costs, 0 where it has none.
    /// </summary>
    int GetMinimumUnits(int unit) {
        // The first cost of a unit's type decides its minimum.
        foreach (ExpeditionSystem.ExpeditionFactory.ResourceMatrix resourceCost in selectedFactory.resourceCosts) {
            if (resourceCost.resourceType == unitTypes[unit]) {
                return resourceCost.quantity;
            }
        }
        return 0;
    }

    bool IsUnitFlagged(int unit) {
        return new bool[] { selectedFactory.workers, selectedFactory.soldiers, selectedFactory.cannons }[unit];
    }

    /// <summary>
    /// Units whose flag the selected command does not set are sent as 0.
    /// </summary>
    int GetSentUnits(int unit) {
        return IsUnitFlagged(unit) ? unitCounts[unit] : 0;
    }

    void SendExpedition() {
        // Sends the counts at the moment of the click. selectedFactory is kept, so reopening the
        // window shows the same command.
        expeditionSystem.CreateExpedition(selectedFactory.expeditionType, GetSentUnits(0), GetSentUnits(1), GetSentUnits(2));
        ToggleCommandWindow(false);
    }

    UI_Block CreateBlock(Transform parent, Sprite iconSprite) {
        UI_Block block = Instantiate(blockPrefab, parent);
        // A null sprite leaves the copy's icon empty, as for unit and line blocks.
        block.iconImage.sprite = iconSprite;
        return block;
    }

    void AddClick(UI_Block block, UnityAction call) {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        // The event data is dropped; the call takes no arguments.
        entry.callback.AddListener((eventData) => { call(); });
        block.eventTrigger.triggers.Add(entry);
    }

    void ClearLines() {
        foreach (UI_Block block in lineBlocks) {
            Destroy(block.gameObject);
        }
        lineBlocks.Clear();
    }
}
