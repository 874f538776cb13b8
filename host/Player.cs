// A stand-in of the Unity player and its renderer: it builds the objects that the game's scene would
// hold, loads their serialized values from data/, runs the frame loop, takes typed lines as input and
// draws the UI as a text screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Holds the scene's root objects. The constructor builds and wires them, then Main alternates Step
/// and Render, and a number typed for Step picks from the elements that the previous Render
/// numbered.
/// </summary>
public class Player {

    public EconomySystem economySystem;
    public ExpeditionSystem expeditionSystem;
    public MessengerSystem messengerSystem;
    public UserInterfaceSystem userInterfaceSystem;
    public CameraController cameraController;

    /// <summary>
    /// Objects created without a parent, in creation order. Render draws them and
    /// GetActiveBehaviours walks them in this order, so the Game object's systems are called before
    /// the camera and the canvas.
    /// </summary>
    List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Behaviours whose Start has already run. HashSet.Add returns false for a behaviour seen
    /// before, so Start runs once per behaviour; a block copied by Instantiate is a new object and
    /// gets its own Start.
    /// </summary>
    HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
    /// <summary>
    /// Filled by Render in drawing order, so element n on the screen is clickables[n - 1]. Step
    /// reads the list as the last Render left it.
    /// </summary>
    List<Component> clickables = new List<Component>();

    public static void Main() {
        Player player = new Player();
        // The reader thread only enqueues and the loop dequeues at most one line per frame, so
        // lines typed together are handled on consecutive frames.
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) {
                lines.Enqueue(line);
            }
        });
        // A background thread does not by itself keep the process running while it waits in
        // ReadLine.
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        string shown = null;
        while (true) {
            // Time since the last restart, which covers the previous frame's Step, Render, console
            // write and 20 ms sleep; on the first frame it is the short time since StartNew.
            float deltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            // Leaves input null when nothing was typed, which Step takes as no key this frame.
            lines.TryDequeue(out string input);
            player.Step(deltaTime, input);
            string screen = player.Render();
            // The console is written only when the text changes. The escape sequences move the
            // cursor home and clear the screen before the new text is written.
            if (screen != shown) {
                shown = screen;
                Console.Write("\x1b[H\x1b[2J" + screen);
            }
            // Frames come at most about every 20 ms; deltaTime still measures the real time of
            // each one.
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Builds the scene, wires every reference as the inspector would, loads data/ and calls Awake.
    /// </summary>
    public Player() {
        // The four systems share one object, so each frame they are called in the order they are
        // added here.
        GameObject game = CreateObject("Game", null);
        economySystem = game.AddComponent<EconomySystem>();
        expeditionSystem = game.AddComponent<ExpeditionSystem>();
        messengerSystem = game.AddComponent<MessengerSystem>();
        userInterfaceSystem = game.AddComponent<UserInterfaceSystem>();
        UserInterfaceSystem ui = userInterfaceSystem;

        GameObject camera = CreateObject("Main Camera", null);
        cameraController = camera.AddComponent<CameraController>();
        // Render reads this transform's eulerAngles for the camera line at the top of the screen.
        cameraController.cameraTransform = camera.transform;

        GameObject canvas = CreateObject("Canvas", null);
        GameObject prefabs = CreateObject("Prefabs", canvas);
        // An inactive parent hides its children from Draw and from GetActiveBehaviours, so the
        // prefab block is never drawn or called. Copies made by Instantiate under an active parent
        // are, because the Block object itself stays active.
        prefabs.SetActive(false);
        UI_Block block = CreateObject("Block", prefabs).AddComponent<UI_Block>();
        block.text = block.gameObject.AddComponent<Text>();
        block.eventTrigger = block.gameObject.AddComponent<EventTrigger>();
        block.iconImage = CreateObject("Icon", block.gameObject).AddComponent<Image>();
        block.fillImage = CreateObject("Fill", block.gameObject).AddComponent<Image>();
        block.plusButton = CreateButton("+", block.gameObject);
        // The prefab's plus and minus buttons start hidden; UserInterfaceSystem shows them only on
        // its unit blocks.
        block.plusButton.gameObject.SetActive(false);
        block.minusButton = CreateButton("-", block.gameObject);
        block.minusButton.gameObject.SetActive(false);
        ui.blockPrefab = block;

        ui.resourceContent = CreateObject("Resources", canvas).transform;
        CreateButton("Commands", canvas).onClick.AddListener(() => { ui.ToggleCommandWindow(true); });
        ui.taskContent = CreateObject("Tasks", canvas).transform;

        ui.commandWindow = CreateObject("Command Window", canvas);
        ui.commandContent = CreateObject("Command List", ui.commandWindow).transform;
        ui.commandText = CreateText("", ui.commandWindow);
        ui.unitContent = CreateObject("Units", ui.commandWindow).transform;
        ui.sendButton = CreateButton("Send", ui.commandWindow);
        CreateButton("Close", ui.commandWindow).onClick.AddListener(() => { ui.ToggleCommandWindow(false); });
        // Hidden only after its children are made, so the references above exist while the window
        // is closed.
        ui.commandWindow.SetActive(false);

        ui.dialogueWindow = CreateObject("Dialogue Window", canvas);
        ui.speakerText = CreateText("", ui.dialogueWindow);
        ui.lineContent = CreateObject("Lines", ui.dialogueWindow).transform;
        ui.scrollIndicator = CreateText("(Enter)", ui.dialogueWindow).gameObject;
        ui.dialogueWindow.SetActive(false);

        ui.underAttackText = CreateText("The barbarians are attacking!", canvas);
        ui.underAttackText.gameObject.SetActive(false);
        ui.gameOverWindow = CreateText("GAME OVER", canvas).gameObject;
        ui.gameOverWindow.SetActive(false);

        // References that the inspector would set. They are wired before Awake runs, so each
        // behaviour's Awake can already reach the others.
        economySystem.userInterfaceSystem = ui;
        economySystem.messengerSystem = messengerSystem;
        expeditionSystem.economySystem = economySystem;
        expeditionSystem.userInterfaceSystem = ui;
        expeditionSystem.messengerSystem = messengerSystem;
        messengerSystem.economySystem = economySystem;
        messengerSystem.userInterfaceSystem = ui;
        ui.economySystem = economySystem;
        ui.expeditionSystem = expeditionSystem;
        ui.messengerSystem = messengerSystem;

        foreach (MonoBehaviour behaviour in new MonoBehaviour[] { economySystem, expeditionSystem, messengerSystem, ui, cameraController }) {
            // Each behaviour reads data/<its type name>.json next to the executable, such as
            // data/EconomySystem.json. File.ReadAllText throws when the file is missing, and the
            // player stops before its first frame.
            string path = Path.Combine(AppContext.BaseDirectory, "data", behaviour.GetType().Name + ".json");
            JsonUtility.FromJsonOverwrite(File.ReadAllText(path), behaviour);
        }

        // Awake runs once, here, and only on behaviours that are active now. Those under Prefabs
        // or inside the hidden windows get none.
        foreach (MonoBehaviour behaviour in GetActiveBehaviours()) {
            Call(behaviour, "Awake");
        }
    }

    /// <summary>
    /// One frame: a typed line is a key press for this frame, and a number clicks the element that
    /// the last screen numbered. Then Start where not yet called, and Update, on every active
    /// behaviour.
    /// </summary>
    public void Step(float deltaTime, string input) {
        // Static values read by the behaviours during this Step. anyKeyDown is set again on every
        // Step, so it is true only for the frame that got the line.
        Time.deltaTime = deltaTime;
        Input.anyKeyDown = input != null;
        // After a screen with five numbered elements, "3" clicks clickables[2], while "0", "6" or
        // "go" click nothing but still count as a key press. The click runs before Update, so this
        // frame's Update already sees its effects.
        if (int.TryParse(input, out int number) && number >= 1 && number <= clickables.Count) {
            Click(clickables[number - 1]);
        }
        // The list is taken once, so behaviours created during Start, such as the blocks copied in
        // UserInterfaceSystem.Start, get their Start and Update on the next frame. Every
        // behaviour's Start runs before any behaviour's Update.
        List<MonoBehaviour> behaviours = GetActiveBehaviours();
        foreach (MonoBehaviour behaviour in behaviours) {
            if (started.Add(behaviour)) {
                Call(behaviour, "Start");
            }
        }
        foreach (MonoBehaviour behaviour in behaviours) {
            Call(behaviour, "Update");
        }
    }

    /// <summary>
    /// The camera's angles, then every active text indented by depth, each clickable element
    /// numbered and each fill below 1 as a percentage.
    /// </summary>
    public string Render() {
        // Numbering starts again from 1 on every render.
        clickables.Clear();
        StringBuilder screen = new StringBuilder();
        Vector3 angles = cameraController.cameraTransform.eulerAngles;
        // One decimal place each, as in "Camera pitch 1.5, yaw 3.0".
        screen.AppendLine(string.Format("Camera pitch {0:0.0}, yaw {1:0.0}", angles.x, angles.y));
        foreach (GameObject root in roots) {
            Draw(root, 0, screen);
        }
        return screen.ToString();
    }

    void Draw(GameObject gameObject, int depth, StringBuilder screen) {
        // An inactive object hides its whole subtree.
        if (!gameObject.activeSelf) {
            return;
        }
        string indent = new string(' ', 2 * depth);
        List<string> parts = new List<string>();
        string number = null;
        bool off = false;
        foreach (Component component in gameObject.components) {
            // A Button, or an EventTrigger with a PointerClick entry, makes the object clickable.
            // off is set only when a Button cannot currently be clicked.
            if (component is Button || (component is EventTrigger trigger && trigger.triggers.Any(entry => entry.eventID == EventTriggerType.PointerClick))) {
                clickables.Add(component);
                number = "[" + clickables.Count + "]";
                off = component is Button button && !button.interactable;
            } else if (component is Text text && text.text != "") {
                // The continuation lines of a multi-line text get the same indent as the first
                // line.
                parts.Add(text.text.Replace("\n", "\n" + indent));
            } else if (component is Image image && image.fillAmount < 1.0f) {
                // A fill of 1, the prefab's default, shows nothing. A fill of 0.257 shows as "25%"
                // because the value is floored.
                parts.Add(Mathf.FloorToInt(image.fillAmount * 100) + "%");
            }
        }
        if (number != null) {
            // The number leads the line, as in "[3] Send (off)".
            parts.Insert(0, number);
        }
        if (off) {
            parts.Add("(off)");
        }
        if (parts.Count > 0) {
            screen.AppendLine(indent + string.Join(" ", parts));
        }
        foreach (Transform child in gameObject.transform.children) {
            // Children come after their parent, two spaces deeper per level.
            Draw(child.gameObject, depth + 1, screen);
        }
    }

    void Click(Component element) {
        if (element is Button button) {
            // A button that is not interactable ignores the click, though its number still uses up
            // a slot.
            if (button.interactable) {
                button.onClick.Invoke();
            }
        } else {
            // Every PointerClick entry runs in list order, each with a new empty event data.
            foreach (EventTrigger.Entry entry in ((EventTrigger)element).triggers) {
                if (entry.eventID == EventTriggerType.PointerClick) {
                    entry.callback.Invoke(new BaseEventData());
                }
            }
        }
    }

    List<MonoBehaviour> GetActiveBehaviours() {
        List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        foreach (GameObject root in roots) {
            AddActiveBehaviours(root, behaviours);
        }
        return behaviours;
    }

    static void AddActiveBehaviours(GameObject gameObject, List<MonoBehaviour> behaviours) {
        if (gameObject.activeSelf) {
            behaviours.AddRange(gameObject.components.OfType<MonoBehaviour>());
            foreach (Transform child in gameObject.transform.children) {
                AddActiveBehaviours(child.gameObject, behaviours);
            }
        }
    }

    static void Call(MonoBehaviour behaviour, string methodName) {
        // NonPublic lets a private Awake, Start or Update be found. A behaviour without the method
        // is skipped.
        MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (method != null) {
            method.Invoke(behaviour, null);
        }
    }

    GameObject CreateObject(string name, GameObject parent) {
        GameObject gameObject = new GameObject(name);
        if (parent == null) {
            // Parented objects are appended to their parent's children, so the drawing order
            // follows the creation order.
            roots.Add(gameObject);
        } else {
            gameObject.transform.SetParent(parent.transform);
        }
        return gameObject;
    }

    Text CreateText(string text, GameObject parent) {
        Text component = CreateObject("Text", parent).AddComponent<Text>();
        component.text = text;
        return component;
    }

    Button CreateButton(string text, GameObject parent) {
        Button button = CreateObject(text, parent).AddComponent<Button>();
        // The button's label sits on the button's own object, so Draw prints it on the numbered
        // line, as in "[1] Commands".
        button.gameObject.AddComponent<Text>().text = text;
        return button;
    }
}
