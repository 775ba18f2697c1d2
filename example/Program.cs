// Starts the game on the host and reads one command a line until quit or the end of input.
using System;
using System.Globalization;
using System.Threading;

/// <summary>
/// Runs a text command loop over the host: each line's first word picks an action, and the rest is
/// its argument.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Invariant culture makes float.Parse in Host.Peer read 1.5 and the 0.00 format in Show
        // print a dot on every machine.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        // The first argument, if given, is the player's name; otherwise player.
        Host host = new Host(args.Length > 0 ? args[0] : "player");
        string line;
        while ((line = Console.ReadLine()) != null && !UnityEngine.Application.isQuitting)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // rest is the line after the first word with outer spaces trimmed, e.g. type hello
            // there gives hello there.
            string rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
            int n;
            switch (words[0])
            {
                case "quit":
                    return;
                case "frames":
                    // A missing or bad count runs one frame; left and right hold the stick for 30
                    // frames by default.
                    host.RunFrames(int.TryParse(rest, out n) ? n : 1);
                    break;
                case "left":
                case "right":
                    host.Stick(words[0] == "left" ? -1 : 1, int.TryParse(rest, out n) ? n : 30);
                    break;
                case "jump":
                    host.Jump();
                    break;
                case "click":
                    if (!host.Click(rest))
                    {
                        Console.WriteLine("no active object " + rest);
                    }
                    break;
                case "type":
                    host.Type(rest);
                    break;
                case "ad":
                    host.Ad(rest);
                    break;
                case "peer":
                    if (words.Length < 3)
                    {
                        Console.WriteLine("peer NAME join|move X Y|talk TEXT|jump|fall|die|restart|damage N|leave");
                        break;
                    }
                    // The fourth field is the rest of the line, so peer bob talk hi there passes
                    // hi there as one argument.
                    host.Peer(words[1], words[2], words.Length > 3 ? line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries)[3] : "");
                    break;
                case "show":
                    Console.Write(host.Show());
                    break;
                default:
                    Console.WriteLine("unknown command " + words[0]);
                    break;
            }
        }
    }
}
