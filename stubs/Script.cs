// A stand-in for ScriptHookVDotNet v3's GTA.Script and GTA.Game, the GTA V script host's API: not the game.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;
using GTA.UI;

namespace GTA
{
    public enum Control
    {
        Context,
        Enter
    }

    public abstract class Script
    {
        public event EventHandler Tick;
#pragma warning disable CS0067 // no keyboard reaches the stand-in
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
#pragma warning restore CS0067

        // No game frames run in the stand-in, so a wait returns at once.
        public static void Wait(int ms)
        {
        }

        // The host's frame: raises Tick once, then the controls pressed for it are released.
        public void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
            Game.Pressed.Clear();
        }
    }

    public sealed class Player
    {
        public Ped Character { get; } = World.Add(new Ped(new Model("player"), Vector3.Zero, 0f));
        /// <summary>
        /// This is a plain number here. The host's property reads and writes the character's cash
        /// in the game.
        /// </summary>
        public int Money { get; set; }
    }

    public static class Game
    {
        internal static readonly HashSet<Control> Pressed = new HashSet<Control>();

        public static Player Player { get; private set; } = new Player();

        public static bool IsControlJustPressed(Control control) => Pressed.Contains(control);

        // The host presses a control for the next frame.
        public static void Press(Control control) => Pressed.Add(control);

        // A fresh game: an empty world but for a new player on foot at the origin, with no money and nothing recorded.
        public static void Reset()
        {
            World.Blips.Clear();
            World.Entities.Clear();
            Function.Calls.Clear();
            Notification.Tickers.Clear();
            Pressed.Clear();
            Player = new Player();
        }
    }
}
