/*
 * Loads every dialogue entry once in Awake into a map keyed by id. PlayForNode then plays a chain
 * of lines on the story canvas: each line waits its delay, shows for its duration, and then either
 * follows its next id or, when auto-advancing, asks the story player to advance and ends. Only one
 * chain runs at a time, because every new play or clear first stops all coroutines on this
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the dialogue lines of Story/dialogues.json on the story canvas, one node at a time.
/// </summary>
public class DialogueManager : MonoBehaviour
{
    private const string DataPath = "Story/dialogues.json";
    private readonly Dictionary<string, DialogueData> dialoguesById = new Dictionary<string, DialogueData>();

    private void Awake()
    {
        DialoguesData data = JsonLoader.LoadJson<DialoguesData>(DataPath);
        if (data?.dialogues == null)
        {
            Debug.LogError($"[DialogueManager] Failed to load {DataPath}", this);
            return;
        }

        foreach (DialogueData dialogue in data.dialogues)
        {
            if (!string.IsNullOrEmpty(dialogue.id))
            {
                // A later entry with the same id replaces the earlier one; entries with a null or
                // empty id are dropped.
                dialoguesById[dialogue.id] = dialogue;
            }
        }
    }

    /// <summary>
    /// An id without a dialogue leaves the current line as it is.
    /// </summary>
    public void PlayForNode(string nodeId)
    {
        DialogueData dialogue = FindDialogue(nodeId);
        if (dialogue == null)
        {
            Debug.Log($"[DialogueManager] No dialogue for {nodeId}");
            return;
        }

        // Stops any chain already playing, so a new node cuts off the current line at once.
        StopAllCoroutines();
        StartCoroutine(PlayLines(dialogue));
    }

    public void ClearDialogue()
    {
        StopAllCoroutines();
        StoryCanvasController.Active?.HideDialogue();
    }

    private IEnumerator PlayLines(DialogueData dialogue)
    {
        while (dialogue != null)
        {
            if (dialogue.delay > 0f)
            {
                // Realtime waits keep dialogue running while Time.timeScale is 0.
                yield return new WaitForSecondsRealtime(dialogue.delay);
            }

            string text = StoryTextUtility.Resolve(dialogue.ko, dialogue.en, dialogue.ja, dialogue.text);
            StoryCanvasController.Active?.ShowDialogue(text, dialogue.duration);
            yield return new WaitForSecondsRealtime(dialogue.duration);

            if (dialogue.autoAdvance)
            {
                yield return new WaitForSecondsRealtime(dialogue.advanceDelay);
                // The next node's dialogue starts inside this call, so this routine ends here.
                GameManager.Instance.StoryPlayer.RequestAdvance();
                yield break;
            }

            // A null, empty or unknown next id ends the loop; nothing here hides the last line.
            dialogue = FindDialogue(dialogue.next);
        }
    }

    private DialogueData FindDialogue(string id)
    {
        // Null or empty ids return null without touching the dictionary, whose lookup would throw
        // on a null key.
        return !string.IsNullOrEmpty(id) && dialoguesById.TryGetValue(id, out DialogueData dialogue) ? dialogue : null;
    }
}
