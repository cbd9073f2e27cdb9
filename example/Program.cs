// The start: plays Unity's part. It builds the scene, runs the player loop in real time at about 60
// frames a second, and turns typed lines into what a keyboard, a mouse and a screen would give.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using torvavan.headshot.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace torvavan.headshot.Example
{
    /// <summary>
    /// Console lines are read on a background thread and queued. The main loop takes them between
    /// frames and keeps the engine stepping in real time. A typed "wait" holds back later lines
    /// without stopping the frames.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Target frame length, about 0.0167 s. After each Step the loop sleeps off whatever is
        /// left of it. A frame that runs longer gets no sleep, and the next one starts at once.
        /// </summary>
        const float FrameTime = 1f / 60;
        /// <summary>
        /// Actions whose value is a Vector2 built from up to two typed numbers. Run matches these
        /// names ignoring case; every other action gets one float.
        /// </summary>
        static readonly string[] s_VectorActions = { "Move", "Look" };
        /// <summary>
        /// Callbacks queued by Run to fire after the next Engine.Step. Both Run and Step are called
        /// from the main loop's thread only, so the list is not shared with the reader thread.
        /// </summary>
        static readonly List<Action> s_NextFrame = new();

        public static void Main(string[] args)
        {
            // Batch mode is set before the scene is built, so the flag already holds while the
            // scene is built. It also decides below whether the end of input ends the run.
            Application.isBatchMode = args.Contains("-batchmode");
            Scene.Build();
            var lines = new BlockingCollection<string>();
            // ReadLine blocks, so reading runs off the main thread and hands lines over through
            // the BlockingCollection. Being a background thread, it does not keep the process
            // alive once Main returns.
            new Thread(() =>
            {
                string line;
                while ((line = System.Console.ReadLine()) != null) lines.Add(line);
                // When standard input ends, ReadLine returns null. Marking the collection complete
                // lets IsCompleted turn true once every queued line has been taken.
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // last holds the time of the previous Step. waitUntil is the time before which no
            // further typed line is run.
            var clock = Stopwatch.StartNew();
            var last = 0.0;
            var waitUntil = 0.0;
            while (!Application.hasQuit)
            {
                // TryTake never blocks, so all queued lines run in the same frame until one asks
                // for a wait. For example, "wait 2" at t = 5 s sets waitUntil to 7. Later lines
                // stay queued while frames keep stepping.
                while (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out var line))
                {
                    var wait = Run(line);
                    // A result of zero or less leaves any earlier wait unchanged.
                    if (wait > 0) waitUntil = clock.Elapsed.TotalSeconds + wait;
                }
                // Without a console the game ends when its input does, unless it is a dedicated server.
                if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil && !Application.isBatchMode) break;
                var now = clock.Elapsed.TotalSeconds;
                // The delta is clamped to between 0.001 and 0.1 s. A 0.5 s stall steps the game by
                // only 0.1 s, and two frames run back to back are never stepped by zero.
                Step((float)Math.Clamp(now - last, 0.001, 0.1));
                last = now;
                // The time left of this frame after the step. For example, if Step took 0.005 s,
                // the loop sleeps about 0.0117 s.
                var sleep = FrameTime - (clock.Elapsed.TotalSeconds - now);
                if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
            }
            // Reached both when the game quits and when the input ends outside batch mode.
            Engine.Reset();
        }

        /// <summary>One frame; a mouse movement reads as zero again on the frame after it.</summary>
        public static void Step(float deltaTime)
        {
            // The engine frame runs first, so a value triggered by Run is seen for exactly one
            // Engine.Step before its queued reset fires.
            Engine.Step(deltaTime);
            // The queue is copied and cleared before any callback runs. A callback that queues
            // another one therefore defers it to the following frame rather than running it now.
            var next = s_NextFrame.ToList();
            s_NextFrame.Clear();
            foreach (var action in next) action();
        }

        /// <summary>Carries out one typed line; returns the seconds to wait before the next one.</summary>
        public static float Run(string line)
        {
            // rest is everything after the second word, with its own spaces kept, for "set". For
            // example, "set Resolution 1920 x 1080" gives "1920 x 1080".
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and asks for no wait.
            if (words.Length == 0) return 0;
            var rest = words.Length > 2 ? line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)[2] : "";
            try
            {
                // Command words match ignoring case. Any other first word falls through and is
                // sent to the players as an input action name.
                switch (words[0].ToLowerInvariant())
                {
                    case "show":
                        System.Console.Write(Show());
                        return 0;
                    case "wait":
                        // A missing number raises IndexOutOfRangeException and a malformed one
                        // raises FormatException. Both are caught below, and then no wait happens.
                        return Number(words[1]);
                    case "key":
                        // The key name is parsed into KeyCode ignoring case. An unknown name
                        // throws ArgumentException, which is reported below.
                        Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                        return 0;
                    case "click":
                        Control<Button>(words[1]).onClick.Invoke();
                        return 0;
                    case "type":
                        // "type" only replaces the field's text. "submit" below also fires
                        // onSubmit with that same text.
                        Control<TMP_InputField>(words[1]).text = Typed(line);
                        return 0;
                    case "submit":
                        var input = Control<TMP_InputField>(words[1]);
                        var text = Typed(line);
                        input.text = text;
                        input.onSubmit.Invoke(text);
                        return 0;
                    case "set":
                        Set(words[1], rest);
                        return 0;
                }
                // The action name is passed on as typed. Every later word must parse as a number,
                // or the whole line is reported as an error.
                var action = words[0];
                var values = words.Skip(1).Select(Number).ToArray();
                // "Move 0 1" gives (0, 1), and "Move 1" gives (1, 0) because missing parts default
                // to 0. "Jump" alone gives 1f, and "Sprint 0" gives 0f.
                object value = s_VectorActions.Contains(action, StringComparer.OrdinalIgnoreCase)
                    ? new Vector2(values.ElementAtOrDefault(0), values.ElementAtOrDefault(1))
                    : values.Length > 0 ? values[0] : 1f;
                // This goes over a copy of PlayerInput.all, and each PlayerInput in it receives
                // the same action and value.
                foreach (var playerInput in PlayerInput.all.ToList())
                {
                    playerInput.Trigger(action, value);
                    // Look behaves like a mouse delta: a zero value is queued for after the next
                    // frame, so the look applies for one frame only.
                    if (action.Equals("Look", StringComparison.OrdinalIgnoreCase))
                        s_NextFrame.Add(() => playerInput.Trigger(action, Vector2.zero));
                }
            }
            catch (Exception e) when (e is ArgumentException or IndexOutOfRangeException or FormatException)
            {
                // Only these three exception types are printed, prefixed with "?". Any other
                // exception leaves Run and ends the loop.
                System.Console.WriteLine($"? {e.Message}");
            }
            return 0;
        }

        /// <summary>The text typed into an input: all after its name and one space, its own spaces kept.</summary>
        static string Typed(string line) => Regex.Match(line, @"^\s*\S+\s+\S+ ?(.*)$").Groups[1].Value;

        /// <summary>
        /// The invariant culture makes "0.5" parse the same under any system locale, while "0,5"
        /// throws FormatException.
        /// </summary>
        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Scene.Find skips hidden controls, so a control that is not shown gives the same "no ...
        /// is shown" error as a wrong name.
        /// </summary>
        static T Control<T>(string name) where T : Component =>
            Scene.Find<T>(name) ?? throw new ArgumentException($"no {typeof(T).Name} named {name} is shown");

        /// <summary>
        /// The name is tried as a Toggle first, then a Slider, then a TMP_Dropdown, so the first
        /// type found under that name wins. A toggle turns on only for exactly "on", "true" or "1";
        /// any other text turns it off. A dropdown first matches option text and otherwise reads
        /// the value as an index. For example, with options "Low" and "High", "High" selects 1 and
        /// "0" selects 0.
        /// </summary>
        static void Set(string name, string value)
        {
            if (Scene.Find<Toggle>(name) is { } toggle) toggle.isOn = value is "on" or "true" or "1";
            else if (Scene.Find<Slider>(name) is { } slider) slider.value = Number(value);
            else
            {
                var dropdown = Control<TMP_Dropdown>(name);
                var index = dropdown.options.FindIndex(option => option.text == value);
                dropdown.value = index >= 0 ? index : int.Parse(value);
            }
        }

        /// <summary>What the screen would show: shown canvases, visible renderers and the camera.</summary>
        public static string Show()
        {
            // Each shown canvas gets a "[name]" header with indented lines for the controls it
            // holds. Visible renderers and the camera follow.
            var screen = new StringBuilder();
            foreach (var canvas in Engine.Live<Canvas>().Where(c => c.isActiveAndEnabled))
            {
                screen.AppendLine($"[{canvas.name}]");
                foreach (var component in canvas.GetComponentsInChildren<Component>())
                {
                    // The first matching arm wins. Text inside an input field is skipped because
                    // the field's own line already shows that text. A dropdown shows its selected
                    // option, which is blank when the index has no option, then the full option
                    // list.
                    var line = component switch
                    {
                        TMP_Text text when text.GetComponentInParent<TMP_InputField>() == null =>
                            $"{text.name}: {text.text}{Colour(text.color)}",
                        TMP_InputField input => $"{input.name} [{input.text}]",
                        Toggle toggle => $"{toggle.name} [{(toggle.isOn ? "x" : " ")}]",
                        Slider slider => $"{slider.name} {slider.value:0.##}",
                        TMP_Dropdown dropdown => $"{dropdown.name} <{dropdown.options.ElementAtOrDefault(dropdown.value)?.text}> " +
                                                 $"of {string.Join(", ", dropdown.options.Select(o => o.text))}",
                        Button button => $"({button.name})",
                        Image image => $"{image.name}{Colour(image.color)}",
                        _ => null,
                    };
                    // Components with no matching arm add no line.
                    if (line != null) screen.AppendLine("  " + line);
                }
            }
            foreach (var renderer in Engine.Live<Renderer>().Where(r => r.enabled && r.gameObject.activeInHierarchy))
            {
                // The owner is the nearest PlayerData at or above the renderer, so a player's body
                // and head are both labelled with that player's name.
                var player = renderer.GetComponentInParent<PlayerData>();
                var owner = player != null ? $" of {player.m_PlayerName.Value}" : "";
                screen.AppendLine($"{renderer.name}{owner} at {renderer.transform.position} {renderer.shownColour}");
            }
            // Camera.main is the camera tagged MainCamera, which Scene tags when it builds the
            // camera.
            screen.AppendLine($"Camera at {Camera.main.transform.position}, cursor {Cursor.lockState}");
            return screen.ToString();
        }

        /// <summary>
        /// White is left out, so only tinted text and images show a colour.
        /// </summary>
        static string Colour(Color colour) => colour == Color.white ? "" : $" {colour}";
    }
}
