// Stand-in for the Unity engine: Debug, PlayerPrefs, Application, QualitySettings and the inspector attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Print(message);
        }

        public static void LogError(object message)
        {
            Print(message);
        }

        // One line each, even for a message (an exception) with line breaks.
        static void Print(object message)
        {
            Console.WriteLine((message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " "));
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue)
        {
            return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }
    }

    public static class Application
    {
        public static int targetFrameRate;

        // Stand-in only: set by Quit; the host stops after the frame.
        public static bool isQuitting;

        public static void Quit()
        {
            isQuitting = true;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}
