/*
 * Loads memory notes from notes.json and unlocks each note whose unlockNode exactly equals a node
 * reported by the bound story manager, either at bind time or through its node-change event. The
 * title and content getters return text only for unlocked notes, while TryGetRawPage reads any
 * loaded note regardless of unlock state. ResetForNewGameSession clears the unlocks and rebinds to
 * GameManager's current story.
 */
using System.Collections.Generic;
using UnityEngine;

public class MemoryNoteManager : MonoBehaviour
{
    private readonly Dictionary<string, NoteEntry> notesById = new Dictionary<string, NoteEntry>();
    private readonly HashSet<string> unlockedIds = new HashSet<string>();
    private StoryManager boundStory;

    private void Start()
    {
        LoadNotesIfNeeded();
        BindStory(GameManager.Instance?.Story);
    }

    private void OnDestroy()
    {
        UnbindStory();
    }

    public void ResetForNewGameSession()
    {
        unlockedIds.Clear();
        LoadNotesIfNeeded();
        BindStory(GameManager.Instance?.Story);
    }

    private void LoadNotesIfNeeded()
    {
        // A non-empty dictionary doubles as the loaded flag, so a file with no valid entries is
        // re-read on every call.
        if (notesById.Count > 0)
        {
            return;
        }

        NotesData data = JsonLoader.LoadJson<NotesData>("Notes/notes.json");
        if (data == null || data.notes == null)
        {
            Debug.LogError("Failed to load notes.json");
            return;
        }

        foreach (NoteEntry entry in data.notes)
        {
            if (entry != null && !string.IsNullOrEmpty(entry.id))
            {
                notesById[entry.id] = entry;
            }
        }
    }

    private void BindStory(StoryManager story)
    {
        // Rebinding the same story manager does nothing. After a session reset, this means the
        // current node is not replayed and unlocks resume at the next node change.
        if (ReferenceEquals(boundStory, story))
        {
            return;
        }

        UnbindStory();
        boundStory = story;
        if (boundStory == null)
        {
            return;
        }

        boundStory.OnNodeChanged += HandleNodeChanged;
        HandleNodeChanged(boundStory.CurrentNodeId);
    }

    private void UnbindStory()
    {
        if (boundStory != null)
        {
            boundStory.OnNodeChanged -= HandleNodeChanged;
        }

        boundStory = null;
    }

    private void HandleNodeChanged(string nodeId)
    {
        foreach (NoteEntry entry in notesById.Values)
        {
            // Uses exact string comparison with no phase normalization; entries are never null
            // here because loading skips null and id-less entries.
            if (entry.unlockNode == nodeId)
            {
                unlockedIds.Add(entry.id);
            }
        }
    }

    public bool IsUnlocked(string noteId)
    {
        return !string.IsNullOrEmpty(noteId) && unlockedIds.Contains(noteId);
    }

    public string GetUnlockedContent(string noteId)
    {
        if (!IsUnlocked(noteId) || !notesById.TryGetValue(noteId, out NoteEntry entry))
        {
            return string.Empty;
        }

        return entry.content ?? string.Empty;
    }

    public string GetUnlockedTitle(string noteId)
    {
        if (!IsUnlocked(noteId) || !notesById.TryGetValue(noteId, out NoteEntry entry))
        {
            return string.Empty;
        }

        return entry.title ?? string.Empty;
    }

    public bool TryGetRawPage(string noteId, out string page)
    {
        page = string.Empty;
        if (string.IsNullOrEmpty(noteId) || !notesById.TryGetValue(noteId, out NoteEntry entry))
        {
            return false;
        }

        string title = entry.title ?? string.Empty;
        string content = entry.content ?? string.Empty;
        if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(content))
        {
            return false;
        }

        // For example, title "Diary" and content "Rain" give "Diary\n\nRain"; a blank title yields
        // the content alone.
        page = string.IsNullOrWhiteSpace(title) ? content : $"{title}\n\n{content}";
        return true;
    }
}
