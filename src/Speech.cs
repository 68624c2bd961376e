/*
 * Plays named dialogues. Awake loads all lines of the Speeches text resource into lists keyed by
 * name, and Play starts one for an actor. Update advances a short speech on a fixed timer and any
 * other speech on Next or auto-scroll. Each line's action goes to the actor, and after the last
 * line the text clears and the actor gets EndOfInteraction.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Speech : MonoBehaviour
{
    public static bool isAutoScrollEnabled;

    [SerializeField] private float readingTime = 3f;

    /// <summary>
    /// Each entry holds English, Russian and an action, empty when the line has none.
    /// </summary>
    private Dictionary<string, List<string[]>> speeches = new Dictionary<string, List<string[]>>();
    private MyControls Inputs;
    private TMP_Text text;
    private TextLanguages languages;
    private Actor actor;
    private string speechName;
    private List<string[]> lines;
    private int index;
    private float timer;
    private float shortTime;

    private void Awake()
    {
        Inputs = new MyControls();
        text = GetComponent<TMP_Text>();
        languages = GetComponent<TextLanguages>();

        // Each line: name | English | Russian [| action]
        foreach (string line in Resources.Load<TextAsset>("Speeches").text.Split('\n'))
        {
            string[] parts = line.Split('|');
            // Blank lines and lines with fewer than three fields are skipped.
            if (parts.Length < 3) continue;

            string name = parts[0].Trim();
            if (!speeches.ContainsKey(name))
            {
                speeches[name] = new List<string[]>();
            }
            speeches[name].Add(new[] { parts[1].Trim(), parts[2].Trim(), parts.Length > 3 ? parts[3].Trim() : "" });
        }
    }

    private void OnEnable()
    {
        Inputs.Enable();
    }

    private void OnDisable()
    {
        Inputs.Disable();
    }

    public void Play(Actor actor, string name, float time)
    {
        this.actor = actor;
        speechName = name;
        // An unknown name throws, as the dictionary indexer does.
        lines = speeches[name];
        shortTime = time;
        index = -1;
        NextLine();
    }

    private void Update()
    {
        if (lines == null) return;

        timer += Time.deltaTime;
        // A short speech ignores input: with time 2, each line stays 2 seconds.
        if (shortTime > 0 ? timer >= shortTime
            : Inputs.PlayerControl.Next.WasPressedThisFrame() || isAutoScrollEnabled && timer >= readingTime)
        {
            NextLine();
        }
    }

    private void NextLine()
    {
        index++;
        timer = 0;
        if (index == lines.Count)
        {
            // Cleared before EndOfInteraction, so a Play called from that callback keeps its new
            // lines.
            lines = null;
            Show("", "");
            actor.EndOfInteraction(speechName);
            return;
        }

        string[] line = lines[index];
        Show(line[0], line[1]);
        if (line[2] != "")
        {
            actor.MakeAction(line[2]);
        }
    }

    private void Show(string en, string ru)
    {
        languages.SetLanguagesText(en, ru);
        text.text = PlayerPrefs.GetInt("Language") == 1 ? ru : en;
    }
}
