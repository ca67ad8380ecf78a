// The start's keyboard and mouse: input lines become device events fed to the engine stand-in's
// Input, spread over frames of the player loop as a person's key presses and mouse moves are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Studio.Start
{
    public static class Devices
    {
        /// <summary>
        /// Presses a chord such as "ctrl+shift+s" (modifiers first, in an earlier frame than the key, as a
        /// person's are: the shortcut manager gives any key event of the arrow's frame the arrow's code)
        /// and holds it over at least two frames of the player loop before releasing it.
        /// </summary>
        public static void PressKeys(string chord)
        {
            var keys = chord.Split('+').Select(KeyOf).ToList();
            for (var i = 0; i < keys.Count; i++)
            {
                if (i > 0 && i == keys.Count - 1)
                {
                    WaitFrames(2);
                }
                Input.FeedKeyDown(keys[i]);
            }
            WaitFrames(3);
            for (var i = keys.Count - 1; i >= 0; i--)
            {
                Input.FeedKeyUp(keys[i]);
            }
            WaitFrames(2);
        }

        private static KeyCode KeyOf(string name)
        {
            return name.ToLowerInvariant() switch
            {
                "ctrl" or "control" => KeyCode.LeftControl,
                "shift" => KeyCode.LeftShift,
                "alt" => KeyCode.LeftAlt,
                "cmd" or "command" => KeyCode.LeftCommand,
                var key when key.Length == 1 && char.IsLetter(key[0]) => KeyCode.A + (key[0] - 'a'),
                var key when key.Length == 1 && char.IsDigit(key[0]) => KeyCode.Alpha0 + (key[0] - '0'),
                var key => Enum.TryParse<KeyCode>(key, true, out var code) ? code : KeyCode.None,
            };
        }

        /// <summary>
        /// "X Y": a left click at that screen point (pixels from the bottom left, as the engine's
        /// mouse position); false when the argument is no point.
        /// </summary>
        public static bool TryClickAt(string argument)
        {
            var point = Points(argument);
            if (point == null || point.Length != 1)
            {
                return false;
            }
            Debug.Log($"[start] click at {point[0].x} {point[0].y}");
            MoveTo(point[0]);
            Input.FeedMouseButtonDown(0);
            WaitFrames(3);
            Input.FeedMouseButtonUp(0);
            WaitFrames(2);
            return true;
        }

        /// <summary>"X1 Y1 X2 Y2": presses the left button at the first point, moves to the second over several frames and releases it there.</summary>
        public static void Drag(string argument)
        {
            var points = Points(argument);
            if (points == null || points.Length != 2)
            {
                Debug.LogWarning($"[start] a drag needs two screen points: drag {argument}");
                return;
            }
            Debug.Log($"[start] drag from {points[0].x} {points[0].y} to {points[1].x} {points[1].y}");
            MoveTo(points[0]);
            Input.FeedMouseButtonDown(0);
            WaitFrames(3);
            const int steps = 10;
            for (var step = 1; step <= steps; step++)
            {
                Input.FeedMousePosition(Vector3.Lerp(points[0], points[1], step / (float)steps));
                WaitFrames(2);
            }
            WaitFrames(2);
            Input.FeedMouseButtonUp(0);
            WaitFrames(2);
        }

        /// <summary>Types the text one character a frame into Input.inputString, as the keyboard gives it.</summary>
        public static void Type(string text)
        {
            foreach (var character in text)
            {
                Input.FeedText(character.ToString());
                WaitFrames(2);
            }
        }

        /// <summary>
        /// The mouse arrives at the point as a person's does, over the last pixels in separate frames:
        /// the viewport sees it hover first, then what it points at, and a press there reads what the
        /// mouse pointed at before its last move.
        /// </summary>
        private static void MoveTo(Vector3 point)
        {
            for (var pixels = 2; pixels >= 0; pixels--)
            {
                Input.FeedMousePosition(point - new Vector3(pixels, 0f, 0f));
                WaitFrames(2);
            }
        }

        private static Vector3[] Points(string argument)
        {
            var numbers = new List<float>();
            foreach (var part in argument.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                {
                    return null;
                }
                numbers.Add(number);
            }
            if (numbers.Count == 0 || numbers.Count % 2 != 0)
            {
                return null;
            }
            return Enumerable.Range(0, numbers.Count / 2).Select(i => new Vector3(numbers[2 * i], numbers[2 * i + 1], 0f)).ToArray();
        }

        /// <summary>
        /// Waits until the player loop has started that many frames after this call. Input fed before
        /// the call is applied at the start of a frame and work posted runs in the same frame, so two
        /// frames make sure the input was seen, and each frame after that is one more frame it holds.
        /// </summary>
        private static void WaitFrames(int count)
        {
            for (var i = 0; i < count && !EngineLoop.HasQuit; i++)
            {
                using (var done = new ManualResetEventSlim())
                {
                    EngineLoop.Post(done.Set);
                    while (!done.Wait(100) && !EngineLoop.HasQuit)
                    {
                    }
                }
            }
        }
    }
}
