/*
 * Plays queued dialogue conversations one at a time with a typewriter effect.
 * QueueDialogueConversation turns authored DialogueFactory data into a DialogueConverstaion that
 * holds per-line progress. Update waits queueDelayTime, then makes the oldest queued conversation
 * current and hands a fresh DialogueReader to the user interface, which shows whatever text this
 * class writes into it each frame. UpdateDialogueConversation reveals lines character by character
 * and lets any key skip a line or move to the next message. At the end it removes the dialogue and
 * runs the conversation's callback; EndCurrentConversation cuts a conversation short the same way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessengerSystem : MonoBehaviour
{
    public UserInterfaceSystem userInterfaceSystem;
    public EconomySystem economySystem;
    /// <summary>
    /// Seconds between revealed characters; at most one character appears per frame, so frames
    /// longer than this slow the text down.
    /// </summary>
    public float characterTime;
    /// <summary>
    /// Seconds a finished line stays before the next line starts.
    /// </summary>
    public float endLineTime;
    /// <summary>
    /// Seconds of idle time, with no command window open, before a queued conversation starts.
    /// </summary>
    public float queueDelayTime;

    [Header("Factory")]
    public DialogueFactory welcome;

    //scout
    public DialogueFactory scoutEnemyStudy;
    public DialogueFactory scoutNewLand;
    public DialogueFactory scoutTradeRoute;
    public DialogueFactory scoutBarbarianShowdown;
    public DialogueFactory scoutBarbarianAmbush;
    public DialogueFactory lostSurvivedWorkers;
    public DialogueFactory lostSurvivedSoldiers;
    public DialogueFactory lostSurvivedCannons;
    public DialogueFactory scoutResource;

    //loot
    public DialogueFactory goldLoot;

    //trade
    public DialogueFactory tradeBarbarianAmbush;
    public DialogueFactory tradeReturnedIron;
    public DialogueFactory tradeSuccess;

    //training
    public DialogueFactory trainingSkill;
    public DialogueFactory trainingAttack;
    public DialogueFactory trainingDefence;

    //tax
    public DialogueFactory taxCollected;

    //cannon
    public DialogueFactory builtCannon;

    //recruit
    public DialogueFactory recruitment;

    //research
    public DialogueFactory researchWorkshop;
    public DialogueFactory researchFarming;
    public DialogueFactory researchMining;
    public DialogueFactory researchTraining;
    public DialogueFactory researchConstruction;
    public DialogueFactory farmingYield;
    public DialogueFactory miningYield;

    //build
    public DialogueFactory builtTown;
    public DialogueFactory builtHouse;
    public DialogueFactory builtMine;
    public DialogueFactory builtFarm;
    public DialogueFactory builtWorkshop;
    public DialogueFactory builtGuardTower;
    public DialogueFactory builtAcademy;
    public DialogueFactory builtBarracks;
    public DialogueFactory builtForum;

    //upkeep
    public DialogueFactory soldierDiedAttackPoints;
    public DialogueFactory soldierDiedDefencePoints;
    public DialogueFactory soldierDiedSkillPoints;
    public DialogueFactory workerStarve;
    public DialogueFactory soldierStarve;

    //unhappy
    public DialogueFactory unhappyTradePoints;
    public DialogueFactory unhappyResearchPoints;
    public DialogueFactory unhappyWorkshopPoints;
    public DialogueFactory unhappyFarmingPoints;
    public DialogueFactory unhappyMiningPoints;
    public DialogueFactory unhappyTrainingPoints;
    public DialogueFactory unhappyGdp;

    //war
    public DialogueFactory warBegin;
    public DialogueFactory warWin;
    public DialogueFactory warLost;
    public DialogueFactory warLostSoldier;
    public DialogueFactory warLostCannon;
    public DialogueFactory warLostTown;
    public DialogueFactory warLostHouse;
    public DialogueFactory warLostMine;
    public DialogueFactory warLostFarm;
    public DialogueFactory warLostWorkshop;
    public DialogueFactory warLostGuardTower;
    public DialogueFactory warLostAcademy;
    public DialogueFactory warLostBarracks;
    public DialogueFactory warLostForum;
    public DialogueFactory warBarbarianKilled;

    //generic
    public DialogueFactory youStarve;

    /// <summary>
    /// Grows only in frames where a conversation is waiting and no command window is open; it is
    /// reset only when a conversation starts, so waiting done before a command window opened still
    /// counts.
    /// </summary>
    private float queueDelayDelta;
    /// <summary>
    /// First in, first out: new conversations are appended and index 0 is taken next.
    /// </summary>
    private List<DialogueConverstaion> dialogueConversationQueue = new List<DialogueConverstaion>();
    private DialogueConverstaion currentDialogueConversation;
    private DialogueReader currentDialogueReader;

    /// <summary>
    /// Also true during the queue delay, when a conversation is waiting but not yet shown.
    /// </summary>
    public bool inConversation
    {
        get
        {
            return currentDialogueConversation != null || dialogueConversationQueue.Count > 0;
        }
    }

    //public methods
    public void QueueDialogueConversation(DialogueFactory dialogueFactory, List<object> formatArguments, List<Action> dialogueChoiceCallbacks, Action callback)
    {
        // The whole conversation is built at queue time, so format arguments and the ruler
        // placeholders are fixed now; later changes to the ruler's name do not reach conversations
        // already queued.
        DialogueConverstaion dialogueConversation = new DialogueConverstaion();
        dialogueConversation.messages = new List<DialogueConverstaion.MessageMatrix>();
        dialogueConversation.callback = callback;

        foreach (DialogueFactory.MessageMatrix factoryMessage in dialogueFactory.messages)
        {
            DialogueConverstaion.MessageMatrix messageMatrix = new DialogueConverstaion.MessageMatrix();
            dialogueConversation.messages.Add(messageMatrix);

            messageMatrix.lines = new List<DialogueConverstaion.MessageMatrix.LineMatrix>();
            messageMatrix.speakerName = FilterText(factoryMessage.speakerName);

            string filteredText = factoryMessage.message;

            // Formatting runs on the raw message before splitting and filtering, so the same
            // argument list fills every message; with null arguments, braces in the text are left
            // as written.
            if (formatArguments != null)
                filteredText = string.Format(factoryMessage.message, formatArguments.ToArray());

            // Each '\n' in an authored message becomes its own line, typed out and paused on
            // separately.
            string[] message_lines = filteredText.Split('\n');

            foreach (string messageSplit in message_lines)
            {
                DialogueConverstaion.MessageMatrix.LineMatrix lineMatrix = new DialogueConverstaion.MessageMatrix.LineMatrix();
                messageMatrix.lines.Add(lineMatrix);
                lineMatrix.message = FilterText(messageSplit);
            }
        }

        if (dialogueChoiceCallbacks != null)
        {
            for (int i = dialogueConversation.messages.Count - 1; i >= 0; i--)
            {
                DialogueConverstaion.MessageMatrix messageMatrix = dialogueConversation.messages[i];

                for (int j = messageMatrix.lines.Count - 1; j >= 0; j--)
                {
                    if (dialogueChoiceCallbacks.Count > 0)
                    {
                        messageMatrix.lines[j].callback = dialogueChoiceCallbacks[dialogueChoiceCallbacks.Count - 1];
                        dialogueChoiceCallbacks.RemoveAt(dialogueChoiceCallbacks.Count - 1);
                    }
                }
            }
        }

        //add to queue
        dialogueConversationQueue.Add(dialogueConversation);
    }

    private void UpdateDialogueMessage(DialogueConverstaion.MessageMatrix messageMatrix)
    {
        // Once every line is done this does nothing, and UpdateDialogueConversation sees lineIndex
        // past the end.
        if (messageMatrix.lineIndex < messageMatrix.lines.Count)
        {
            DialogueConverstaion.MessageMatrix.LineMatrix lineMatrix = messageMatrix.lines[messageMatrix.lineIndex];

            if (lineMatrix.characterIndex < lineMatrix.message.Length)
            {
                lineMatrix.characterDelta += Time.deltaTime;

                // At most one character per call; time beyond characterTime is dropped by the
                // reset.
                if (lineMatrix.characterDelta >= characterTime)
                {
                    lineMatrix.characterDelta = 0;
                    // The index rises before the Substring below, so the first character appears
                    // only after characterTime has passed.
                    lineMatrix.characterIndex++;
                }

                //update text reader
                currentDialogueReader.lines[currentDialogueReader.lines.Count - 1].text = lineMatrix.message.Substring(0, lineMatrix.characterIndex);
            }
            else
            {
                // characterDelta now counts the pause after the line, starting from whatever was
                // left over from typing.
                lineMatrix.characterDelta += Time.deltaTime;

                //wait endLineTime
                if (lineMatrix.characterDelta >= endLineTime)
                {
                    // Writing the full message here covers a line skipped by a key press, whose
                    // complete text was never written by the typing branch.
                    currentDialogueReader.lines[currentDialogueReader.lines.Count - 1].text = lineMatrix.message;

                    // The next UpdateDialogueConversation call sees reader lines fewer than
                    // lineIndex + 1 and adds a reader line for this new line.
                    messageMatrix.lineIndex++;
                }
            }
        }
    }

    private void UpdateDialogueConversation()
    {
        // Runs once per frame from Update while a conversation is current; each call either
        // advances the current line, waits at the end of a message, or finishes the conversation.
        DialogueConverstaion dialogueConversation = currentDialogueConversation;

        // Read once so the same key press drives every branch in this frame.
        bool anyKey = Input.anyKeyDown;

        //are there more messages to convert
        if (dialogueConversation.messageIndex < dialogueConversation.messages.Count)
        {
            DialogueConverstaion.MessageMatrix messageMatrix = dialogueConversation.messages[dialogueConversation.messageIndex];

            //are there more lines to convert
            if (messageMatrix.lineIndex < messageMatrix.lines.Count)
            {
                DialogueConverstaion.MessageMatrix.LineMatrix lineMatrix = messageMatrix.lines[messageMatrix.lineIndex];

                //add new line to reader
                if (currentDialogueReader.lines.Count < messageMatrix.lineIndex + 1)
                {
                    // The reader holds one entry per line started so far, and text is always
                    // written to its last entry.
                    currentDialogueReader.speakerName = messageMatrix.speakerName;

                    DialogueReader.LineMatrix line = new DialogueReader.LineMatrix();

                    currentDialogueReader.lines.Add(line);
                    line.callback = lineMatrix.callback;

                    // A line with a choice callback marks the reader, which stops a key press from
                    // advancing past this message below.
                    if (line.callback != null)
                        currentDialogueReader.isCallback = true;
                }

                //skip the current line
                if (anyKey)
                {
                    // Setting both fields sends UpdateDialogueMessage straight to its end-of-line
                    // branch, which writes the full text and advances lineIndex in this same
                    // frame.
                    lineMatrix.characterIndex = lineMatrix.message.Length;
                    lineMatrix.characterDelta = endLineTime;
                }

                UpdateDialogueMessage(messageMatrix);
            }
            //no more lines, show complete dialogue box
            else
            {
                //enable scroll button to signify can scroll
                currentDialogueReader.isEnded = true;

                //is there another message to show
                if (anyKey && !currentDialogueReader.isCallback)
                {
                    // A message whose lines carry callbacks cannot be passed by a key press here.
                    dialogueConversation.messageIndex++;
                    // Clearing lets the next message's lines be added again from the first reader
                    // entry by the check above.
                    currentDialogueReader.lines.Clear();

                    currentDialogueReader.isEnded = false;
                    currentDialogueReader.isCallback = false;
                }
            }
        }
        else
        {
            // The dialogue is removed before the callback runs; any conversation the callback
            // queues starts only after the queue delay.
            userInterfaceSystem.RemoveDialogue();

            if (dialogueConversation.callback != null)
                dialogueConversation.callback();

            currentDialogueConversation = null;
        }
    }

    public void EndCurrentConversation()
    {
        // Stops the current conversation at once but still runs its callback, so effects such as
        // building counts are applied; queued conversations are kept and start after the usual
        // delay.
        if (currentDialogueConversation != null)
        {
            currentDialogueReader.isEnded = true;
            currentDialogueReader.lines.Clear();

            userInterfaceSystem.RemoveDialogue();

            if (currentDialogueConversation.callback != null)
                currentDialogueConversation.callback();

            currentDialogueConversation = null;
        }
    }

    public string FilterText(string text)
    {
        // Replaces the placeholders with the economy's current values; used for speaker names and
        // each line.
        string result = text;
        result = result.Replace("$rulerName", economySystem.rulerName);
        result = result.Replace("$rulerOf", economySystem.rulerOf);

        return result;
    }

    //private methods
    private void Start()
    {
        // The welcome conversation is only queued, so it appears after the first queue delay; it
        // has no callback.
        QueueDialogueConversation(welcome, null, null, null);
    }

    private void Update()
    {
        // Only one conversation plays at a time; queued ones wait until the current one is
        // cleared.
        if (currentDialogueConversation != null)
        {
            UpdateDialogueConversation();
        }
        else if (dialogueConversationQueue.Count > 0 && !userInterfaceSystem.inCommandWindow)
        {
            queueDelayDelta += Time.deltaTime;

            if (queueDelayDelta >= queueDelayTime)
            {
                queueDelayDelta = 0;
                //fetch new conversation in queue
                currentDialogueConversation = dialogueConversationQueue[0];
                dialogueConversationQueue.RemoveAt(0);

                //create new empty reader
                currentDialogueReader = new DialogueReader();
                // Each conversation gets a new reader, so the interface never sees lines from the
                // previous one.
                currentDialogueReader.lines = new List<DialogueReader.LineMatrix>();

                userInterfaceSystem.CreateDialogue(currentDialogueReader);
            }
        }
    }

    //calc classes
    public class DialogueConverstaion
    {
        /// <summary>
        /// Playback state for one queued conversation, built from a DialogueFactory; its indexes
        /// and per-line timers advance as it plays.
        /// </summary>
        public List<MessageMatrix> messages;
        public int messageIndex; //message index we currently at

        /// <summary>
        /// Runs once, when the conversation finishes or is ended early.
        /// </summary>
        public Action callback;

        public class MessageMatrix
        {
            public string speakerName;
            public List<LineMatrix> lines;
            public int lineIndex; //index we currently at

            public class LineMatrix
            {
                public string message;

                public int characterIndex; //index of character shown so far
                /// <summary>
                /// Seconds accumulated toward characterTime while typing, then toward endLineTime
                /// once the line is complete.
                /// </summary>
                public float characterDelta;

                /// <summary>
                /// Choice callback set by QueueDialogueConversation and copied to the reader line
                /// when the line starts.
                /// </summary>
                public Action callback;
            }
        }
    }

    //read classes
    public class DialogueReader
    {
        /// <summary>
        /// What the interface shows: the speaker and each line started so far, with text written up
        /// to the current character.
        /// </summary>
        public string speakerName;
        public List<LineMatrix> lines;

        /// <summary>
        /// Set once every line of the current message is done; cleared when the next message
        /// starts.
        /// </summary>
        public bool isEnded; //enable scroll
        /// <summary>
        /// Set when any line of the current message carries a callback; it blocks key presses from
        /// advancing the message.
        /// </summary>
        public bool isCallback;

        public class LineMatrix
        {
            public string text;
            public Action callback;
        }
    }

    //derived classes
    [Serializable]
    public class DialogueFactory
    {
        /// <summary>
        /// Serializable authored content; each entry becomes one message whose text is split into
        /// lines on '\n'.
        /// </summary>
        public List<MessageMatrix> messages;

        [Serializable]
        public class MessageMatrix
        {
            public string speakerName;
            /// <summary>
            /// Shows a multi-line text box in the Unity inspector.
            /// </summary>
            [TextAreaAttribute]
            public string message;
        }
    }
}
