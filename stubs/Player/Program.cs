// Stand-in for the Unity player: loads the game at a scene (the boot scene DownloadScene unless
// one is named) and reads commands from standard input, one a line:
//   wait S | key NAME | click X Y | drag X1 Y1 X2 Y2 | wheel D | look
// Positions are in the 1280x720 layout, origin top-left, y down. It ends when the game quits or
// the input ends.
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static int Main(string[] args)
    {
        string data = null;
        string scene = "DownloadScene";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
                data = args[++i];
            else
                scene = args[i];
        }
        Host.Start(typeof(Game).Assembly, data ?? Application.persistentDataPath, scene);

        string line;
        while (!Host.Quit && (line = Console.ReadLine()) != null)
        {
            string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0 || p[0].StartsWith("#"))
                continue;
            try
            {
                switch (p[0])
                {
                    case "wait":
                        Host.Wait(F(p[1]));
                        break;
                    case "key":
                        Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true));
                        break;
                    case "click":
                        Host.Click(F(p[1]), F(p[2]));
                        break;
                    case "drag":
                        Host.Drag(F(p[1]), F(p[2]), F(p[3]), F(p[4]));
                        break;
                    case "wheel":
                        Host.Wheel(F(p[1]));
                        break;
                    case "look":
                        Console.Write(Host.Look());
                        break;
                    default:
                        Console.WriteLine("unknown command: " + p[0]);
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
        }
        if (Host.Quit)
            Console.WriteLine("the game quit");
        return 0;
    }
}
