// Stand-in for the Unity engine's Java bridge: the activity object whose calls are printed and listed (no ad SDK is reached).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        // Stand-in only: "method(a, b)" for every Call made, cleared by Engine.Reset.
        public static List<string> calls = new List<string>();
        internal static AndroidJavaObject activity;

        internal AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args)
        {
            string call = methodName + "(" + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")";
            Console.WriteLine("android: " + call);
            calls.Add(call);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }

        // The player's "currentActivity", the one activity of the run, is the only field read.
        public T GetStatic<T>(string fieldName)
        {
            activity ??= new AndroidJavaObject();
            return (T)(object)activity;
        }
    }
}
