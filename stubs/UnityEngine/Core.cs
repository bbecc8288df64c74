// Stand-in for the game engine's small types: Color, Debug, Time, Application, SystemLanguage,
// coroutines and WaitForSeconds, Sprite.
using System;
using System.Collections;
using System.Globalization;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public enum SystemLanguage
    {
        Arabic,
        English,
        French,
        Unknown
    }

    public static class Application
    {
        // The device language is the machine's UI culture.
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only three languages are told apart; any other culture gives Unknown, where
                // Unity names many more.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ar": return SystemLanguage.Arabic;
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        public static event Action quitting;

        /// <summary>
        /// Only raises quitting; the process keeps running, unlike Unity, whose Quit ends the
        /// player.
        /// </summary>
        public static void Quit()
        {
            if (quitting != null) quitting();
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>
    /// Waits this many seconds of scaled time: with Time.timeScale at 0 it never ends.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _left;

        public WaitForSeconds(float seconds)
        {
            _left = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly string _name;
        readonly IEnumerator _routine;
        internal readonly int _startFrame = PlayerLoop.frameCount;
        internal bool _done;

        internal Coroutine(string name, IEnumerator routine)
        {
            _name = name;
            _routine = routine;
        }

        internal void Step(float scaledSeconds)
        {
            if (_done) return;
            // Any other yielded value, a Coroutine too, resumes next frame, unlike Unity, which
            // waits for a yielded coroutine to finish.
            WaitForSeconds wait = _routine.Current as WaitForSeconds;
            if (wait != null)
            {
                wait._left -= scaledSeconds;
                if (wait._left > 0) return;
            }
            if (!_routine.MoveNext()) _done = true;
        }
    }

    public class Sprite : Object
    {
    }
}
