using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

// The host's part: builds the first level, holds the keys named on the command line (w, shift, space, esc, mouse0, mouse1...),
// moves the mouse each frame for "right" or "left", and runs the loop for four seconds of game time, printing every half second.
Level level = Level.Build();
float mouseX = 0;
foreach (string key in args.Select(a => a.ToLowerInvariant()))
{
    if (key == "right" || key == "left")
    {
        mouseX += key == "right" ? 2 : -2;
        continue;
    }
    InputControl control = key switch
    {
        "mouse0" => Mouse.current["leftButton"],
        "mouse1" => Mouse.current["rightButton"],
        "shift" => Keyboard.current["leftShift"],
        "esc" => Keyboard.current["escape"],
        _ => Keyboard.current[key]
    };
    control.Set(1);
}
Console.WriteLine("Level built; holding: " + (args.Length > 0 ? string.Join(" ", args) : "nothing"));

HoofControl[] hooves = level.Hooves.Hooves;
bool[] stepping = new bool[hooves.Length];
int steps = 0;
for (int frame = 1; frame <= 240; frame++)
{
    Mouse.current["delta/x"].Set(mouseX);
    HostLoop.Frame();
    for (int i = 0; i < hooves.Length; i++)
    {
        steps += hooves[i].lerp < 1 && !stepping[i] ? 1 : 0;
        stepping[i] = hooves[i].lerp < 1;
    }
    if (frame % 30 == 0)
    {
        Vector3 p = level.Body.position;
        // HoovesManager picks the player's steps by its speed (over 3 trot, over 6 gallop); its Gait field is set only for agents.
        float speed = new Vector3(level.Body.linearVelocity.x, 0, level.Body.linearVelocity.z).magnitude;
        string gait = speed > 6 ? "gallop" : speed > 3 ? "trot" : "walk";
        bool resting = Physics.Raycast(p, Vector3.down, out RaycastHit hit, 2, 1) && hit.distance < 1.1f && Mathf.Abs(level.Body.linearVelocity.y) < 0.1f;
        string lifted = string.Join(", ", level.Pickables.Where(o => o.isPicked()).Select(o => o.name + " " + F(o.transform.position)));
        Console.WriteLine($"t={Time.time:F1}s camera turned {level.Pivot.transform.rotation.eulerAngles.y:F0}°, player at {F(p)}, {(resting ? "resting on" : "off")} the ground ({hit.distance:F2} above); speed {speed:F1}, {gait}, "
            + $"{steps} hoof steps (stepping: {string.Join(" ", hooves.Where(h => h.lerp < 1).Select(h => h.name).DefaultIfEmpty("none"))}); "
            + $"levitates {(lifted == "" ? "nothing" : lifted)}; says \"{level.Speech.GetComponent<TMP_Text>().text}\"");
    }
}

static string F(Vector3 v) => $"({v.x:F2}, {v.y:F2}, {v.z:F2})";
