// A stand-in for ScriptHookVDotNet v3's GTA.World, Blip and Model, the GTA V script host's API: not the game.
// What the game would show is written to standard output: each blip and entity created or deleted.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public enum BlipSprite
    {
        DollarSign,
        ArmoredTruck
    }

    public enum BlipColor
    {
        Green,
        Yellow
    }

    public enum VehicleHash : uint
    {
        Stockade,
        Baller,
        Cavalcade,
        Intruder,
        Stanier,
        Sanchez
    }

    public enum PedHash : uint
    {
    }

    public static class World
    {
        internal static readonly List<Blip> Blips = new List<Blip>();
        internal static readonly List<Entity> Entities = new List<Entity>();

        public static Blip CreateBlip(Vector3 position) => Add(new Blip(position, null));

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading) => Add(new Vehicle(model, position, heading));

        /// <summary>
        /// This stub ignores dynamic and placeOnGround and always uses heading 0, unlike
        /// ScriptHookVDotNet, where placeOnGround drops the prop onto the ground below the given
        /// position.
        /// </summary>
        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround) => Add(new Prop(model, position, 0f));

        public static Blip[] GetAllBlips() => Blips.ToArray();

        public static Vehicle[] GetAllVehicles() => Entities.OfType<Vehicle>().ToArray();

        public static Ped[] GetAllPeds() => Entities.OfType<Ped>().ToArray();

        public static Prop[] GetAllProps() => Entities.OfType<Prop>().ToArray();

        internal static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            Console.WriteLine($"created {entity}");
            return entity;
        }

        internal static Blip Add(Blip blip)
        {
            Blips.Add(blip);
            Console.WriteLine($"created {blip}");
            return blip;
        }
    }

    public sealed class Blip
    {
        private readonly Vector3 position;
        private readonly Entity entity;

        // A blip at a place, or one that follows an entity.
        internal Blip(Vector3 position, Entity entity)
        {
            this.position = position;
            this.entity = entity;
        }

        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public float Scale { get; set; }
        public bool IsShortRange { get; set; }
        public string Name { get; set; }

        public Vector3 Position => entity == null ? position : entity.Position;

        public bool Exists() => World.Blips.Contains(this);

        public void Delete()
        {
            if (World.Blips.Remove(this))
            {
                Console.WriteLine($"deleted {this}");
            }
        }

        public override string ToString() => $"blip \"{Name}\" at {Position}";
    }

    public struct Model
    {
        private readonly string name;

        public Model(string name)
        {
            this.name = name;
        }

        public Model(VehicleHash hash) : this(hash.ToString())
        {
        }

        public Model(PedHash hash) : this(hash.ToString())
        {
        }

        // Every named model is in the stand-in's game files and loads at once.
        public bool IsValid => name != null;
        public bool IsInCdImage => IsValid;

        public void Request(int timeout)
        {
        }

        public void MarkAsNoLongerNeeded()
        {
        }

        public override string ToString() => name;
    }
}
