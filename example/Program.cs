// The example host: does the script host's part for Gruppe on the stand-in in stubs/. It creates GruppeJob, as
// ScriptHookVDotNet does on load, then plays the player from standard input, a command a line (# starts a comment).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using GTA;
using GTA.Math;

public static class Program
{
    public static void Main()
    {
        // The job advances only when a command below calls RaiseTick; between commands nothing
        // runs.
        var job = new GruppeJob();
        Player player = Game.Player;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Splitting on null splits on any whitespace, and with empty entries dropped a blank
            // line gives no words.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            // The command is echoed in normalised form, so the output shows each command above
            // what it caused.
            Console.WriteLine("> " + string.Join(" ", words));
            switch (words[0])
            {
                case "tick":
                    // "tick" alone runs one frame, "tick 30" runs thirty, and a count of 0 or less
                    // runs none.
                    for (int frame = words.Length > 1 ? int.Parse(words[1]) : 1; frame > 0; frame--)
                    {
                        job.RaiseTick();
                    }
                    break;
                case "press":
                    Game.Press((Control)Enum.Parse(typeof(Control), words[1]));
                    // RaiseTick clears pressed controls after its frame, so a press lasts exactly
                    // this one frame.
                    job.RaiseTick();
                    break;
                case "goto":
                    // Three numbers teleport to coordinates. One number is a one-based index into
                    // the list "blips" prints, so "goto 2" means the second blip, and an index out
                    // of range gives null.
                    if (words.Length == 4)
                    {
                        player.Character.Position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                        break;
                    }
                    Blip target = World.GetAllBlips().ElementAtOrDefault(int.Parse(words[1]) - 1);
                    if (target != null)
                    {
                        player.Character.Position = target.Position;
                    }
                    else
                    {
                        Console.WriteLine($"no blip {words[1]}");
                    }
                    break;
                case "blips":
                    int number = 0;
                    foreach (Blip blip in World.GetAllBlips())
                    {
                        Console.WriteLine($"{++number}: {blip.Name} at {blip.Position}");
                    }
                    break;
                case "onfoot":
                    // Any word other than "yes" puts the player in a vehicle.
                    player.Character.IsOnFoot = words[1] == "yes";
                    break;
                case "wreck":
                    // No frame runs here, so the job only sees the wrecked trucks on the next
                    // tick.
                    foreach (Vehicle truck in World.GetAllVehicles().Where(vehicle => vehicle.Model.Equals(new Model(VehicleHash.Stockade))))
                    {
                        truck.EngineHealth = 0f;
                    }
                    break;
                case "wait":
                    // Frames run about every 100 ms of real time, so "wait 2" gives roughly 20
                    // ticks, letting the job's wall-clock timers run out.
                    DateTime end = DateTime.Now.AddSeconds(Number(words[1]));
                    while (DateTime.Now < end)
                    {
                        job.RaiseTick();
                        Thread.Sleep(100);
                    }
                    break;
                case "money":
                    Console.WriteLine($"money: ${player.Money:N0}");
                    break;
                default:
                    Console.WriteLine($"unknown command: {words[0]}");
                    break;
            }
        }
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same whatever the machine's locale.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
}
