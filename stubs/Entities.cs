// A stand-in for ScriptHookVDotNet v3's GTA.Entity, Vehicle, Ped and Prop, the GTA V script host's API: not the game.
using System;
using GTA.Math;

namespace GTA
{
    public enum VehicleSeat
    {
        Driver,
        Passenger,
        LeftRear,
        RightRear
    }

    public enum VehicleColor
    {
        MetallicBlack
    }

    public enum WeaponHash : uint
    {
        Unarmed,
        Pistol,
        AssaultSMG,
        MicroSMG
    }

    public enum TaskCombatFlags
    {
        None
    }

    public enum TaskThreatResponseFlags
    {
    }

    public abstract class Entity
    {
        private static int lastHandle;
        private Blip blip;

        internal Entity(Model model, Vector3 position, float heading)
        {
            Handle = ++lastHandle;
            Model = model;
            Position = position;
            Heading = heading;
        }

        public int Handle { get; }
        public Model Model { get; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public bool IsPersistent { get; set; }

        public Vector3 ForwardVector => new Vector3((float)-System.Math.Sin(HeadingRadians), (float)System.Math.Cos(HeadingRadians), 0f);
        public Vector3 RightVector => new Vector3((float)System.Math.Cos(HeadingRadians), (float)System.Math.Sin(HeadingRadians), 0f);

        private double HeadingRadians => Heading * System.Math.PI / 180.0;

        public bool Exists() => World.Entities.Contains(this);

        // As in the game, an entity's blip goes with it.
        public void Delete()
        {
            blip?.Delete();
            if (World.Entities.Remove(this))
            {
                Console.WriteLine($"deleted {this}");
            }
        }

        // Attaching is a native, and natives do not run here: nothing is attached.
        public void Detach()
        {
        }

        public Blip AddBlip() => blip = World.Add(new Blip(Position, this));

        public override string ToString() => $"{GetType().Name} #{Handle} {Model} at {Position}";
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
        }

        public bool IsDriveable { get; set; } = true;
        public float EngineHealth { get; set; } = 1000f;
        public bool IsUndriveable { get; set; }
        public VehicleModCollection Mods { get; } = new VehicleModCollection();

        /// <summary>
        /// The seat is ignored in this stub and the ped is only placed at the vehicle's position,
        /// unlike ScriptHookVDotNet, which creates the ped sitting in that seat.
        /// </summary>
        public Ped CreatePedOnSeat(VehicleSeat seat, Model model) => World.Add(new Ped(model, Position, Heading));
    }

    public sealed class VehicleModCollection
    {
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
    }

    public sealed class Ped : Entity
    {
        internal Ped(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
        }

        // The host says whether the player is on foot or in a vehicle.
        public bool IsOnFoot { get; set; } = true;
        public TaskInvoker Task { get; } = new TaskInvoker();
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public int RelationshipGroup { get; set; }
        public float DrivingAggressiveness { get; set; }
        public float MaxDrivingSpeed { get; set; }
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
        }
    }

    // The game's AI does not run in the stand-in: a ped takes its tasks and nothing acts on them.
    public sealed class TaskInvoker
    {
        public void VehicleChase(Ped target)
        {
        }

        public void Combat(Ped target, TaskCombatFlags flags, TaskThreatResponseFlags threatResponseFlags)
        {
        }

        public void ClearAll()
        {
        }
    }

    public sealed class WeaponCollection
    {
        public WeaponHash Current { get; private set; }

        /// <summary>
        /// This stub ignores the ammo count and returns nothing, unlike ScriptHookVDotNet, where
        /// Give returns the weapon.
        /// </summary>
        public void Give(WeaponHash weapon, int ammoCount, bool equipNow, bool isAmmoLoaded)
        {
            if (equipNow)
            {
                Current = weapon;
            }
        }
    }
}
