using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using Xunit;

// Drives the real GruppeJob as the script host does, one frame at a time, on a fresh stand-in world for each test.
public class GruppeJobTests
{
    /// <summary>
    /// DepotStart is where the depot blip and the start marker sit; DepotMarker is where the truck
    /// spawns and where the shift is ended.
    /// </summary>
    private static readonly Vector3 DepotStart = new Vector3(4.610864f, -724.9919f, 32.17279f);
    private static readonly Vector3 DepotMarker = new Vector3(-9.296679f, -724.612f, 31.9086f);

    private readonly GruppeJob job;
    private readonly Ped player;

    public GruppeJobTests()
    {
        Game.Reset();
        job = new GruppeJob();
        player = Game.Player.Character;
    }

    private static List<string> Tickers => Notification.Tickers;

    /// <summary>
    /// Single throws on zero or on several Stockades, so reading this also asserts there is exactly
    /// one truck.
    /// </summary>
    private static Vehicle Truck => World.GetAllVehicles().Single(vehicle => vehicle.Model.Equals(new Model(VehicleHash.Stockade)));

    /// <summary>
    /// The depot blip also uses the dollar sign but is named "Gruppe Job", so only pickups pass the
    /// name check.
    /// </summary>
    private static Blip[] PickupBlips => World.GetAllBlips().Where(blip => blip.Sprite == BlipSprite.DollarSign && blip.Name.StartsWith("Gruppe: ")).ToArray();

    /// <summary>
    /// With heading 0 the forward vector is (0, 1, 0), so Behind(e, 6) is the entity's position
    /// with Y lowered by 6.
    /// </summary>
    private static Vector3 Behind(Entity entity, float metres) => entity.Position - entity.ForwardVector * metres;

    // One frame, with the given controls pressed for it: the native calls made in it.
    private List<(Hash Hash, object[] Arguments)> Frame(params Control[] pressed)
    {
        // The count is taken before the tick, so the calls this frame made are the ones past it.
        int first = Function.Calls.Count;
        foreach (Control control in pressed)
        {
            Game.Press(control);
        }
        job.RaiseTick();
        return Function.Calls.Skip(first).ToList();
    }

    private static IEnumerable<object[]> CallsTo(Hash hash, IEnumerable<(Hash Hash, object[] Arguments)> calls) => calls.Where(call => call.Hash == hash).Select(call => call.Arguments);

    /// <summary>
    /// Help texts reach the game as the first argument of this native, so that is where the prompts
    /// are read.
    /// </summary>
    private static IEnumerable<string> HelpTexts(IEnumerable<(Hash Hash, object[] Arguments)> calls) => CallsTo(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, calls).Select(arguments => (string)arguments[0]);

    /// <summary>
    /// The tests read DRAW_MARKER arguments by index: 1 to 3 are the position, 10 is the first
    /// scale value, and 13 to 16 are red, green, blue and alpha.
    /// </summary>
    private static List<object[]> Markers(IEnumerable<(Hash Hash, object[] Arguments)> calls) => CallsTo(Hash.DRAW_MARKER, calls).ToList();

    // A marker is drawn 1 m below the place it marks.
    private static bool IsAt(object[] marker, Vector3 place) => (float)marker[1] == place.X && (float)marker[2] == place.Y && (float)marker[3] == place.Z - 1f;

    private void StartShift()
    {
        player.Position = DepotStart;
        Frame(Control.Context);
    }

    // Stands 6 m behind the truck to stow: 1 m from its rear, and out of the 5 m around the depot marker where it was spawned.
    private void CollectAndStow()
    {
        // Collected blips are deleted, so index 0 is a different pickup on each call.
        player.Position = PickupBlips[0].Position;
        Frame(Control.Context);
        player.Position = Behind(Truck, 6f);
        Frame(Control.Context);
    }

    /// <summary>
    /// GetField gives null for a name the class does not have, and SetValue or GetValue on that
    /// null then throws.
    /// </summary>
    private static FieldInfo Field(string name) => typeof(GruppeJob).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    // Runs the random-event timer out, frame after frame, until the condition holds.
    private void FireEventsUntil(Func<bool> done)
    {
        // The 2000-frame cap makes a condition that never holds fail at the assert below instead
        // of looping forever. The start time and the flag are set again before every frame, so the
        // timer counts as run out each time.
        for (int frame = 0; frame < 2000 && !done(); frame++)
        {
            Field("eventStartTime").SetValue(job, DateTime.MinValue);
            Field("eventTimerActive").SetValue(job, true);
            job.RaiseTick();
        }
        Assert.True(done());
    }

    [Fact]
    public void TheDepotIsOnTheMapWithItsMarkerWhileNoJobIsActive()
    {
        Blip depot = World.GetAllBlips().Single();
        Assert.Equal(("Gruppe Job", BlipSprite.DollarSign, BlipColor.Green, true), (depot.Name, depot.Sprite, depot.Color, depot.IsShortRange));
        Assert.Equal(0f, depot.Position.DistanceTo(DepotStart));

        // Frame() with no control still draws, and Single asserts that the start marker is the
        // only one while no job runs.
        object[] marker = Markers(Frame()).Single();
        Assert.True(IsAt(marker, DepotStart));
        Color color = Color.DarkGoldenrod;
        // The colour arguments are boxed ints, so the expected values are cast to int before they
        // are compared.
        Assert.Equal(new object[] { (int)color.R, (int)color.G, (int)color.B, (int)color.A }, marker.Skip(13).Take(4));
    }

    [Fact]
    public void ContextAtTheDepotStartsAShiftWithTheTruckAndTwoToFourPickups()
    {
        player.Position = DepotStart;
        Assert.Contains("Press ~INPUT_CONTEXT~ to start work", HelpTexts(Frame()));
        Frame(Control.Context);

        Assert.Equal("Gruppe Shift Started", Tickers[0]);
        Vehicle truck = Truck;
        // The truck spawns exactly on DepotMarker, facing 159.5512 degrees.
        Assert.Equal((0f, 159.5512f), (truck.Position.DistanceTo(DepotMarker), truck.Heading));
        Blip truckBlip = World.GetAllBlips().Single(blip => blip.Sprite == BlipSprite.ArmoredTruck);
        Assert.Equal(("Gruppe: Armored Truck", BlipColor.Yellow, 0f), (truckBlip.Name, truckBlip.Color, truckBlip.Position.DistanceTo(truck.Position)));

        Blip[] pickups = PickupBlips;
        Assert.InRange(pickups.Length, 2, 4);
        Assert.All(pickups, blip => Assert.Equal(BlipColor.Yellow, blip.Color));
        Assert.Equal($"New Job Assigned: {pickups.Length} pickups", Tickers[1]);
        // Single also asserts that the start of the shift played only one sound.
        Assert.Equal("BASE_JUMP_PASSED", CallsTo(Hash.PLAY_SOUND_FRONTEND, Function.Calls).Single()[1]);

        List<object[]> markers = Markers(Frame());
        // marker[14] is the green channel, so 215 tells the pickup markers apart from the depot's
        // colour.
        Assert.All(pickups, blip => Assert.Contains(markers, marker => IsAt(marker, blip.Position) && (int)marker[14] == 215));
        Assert.DoesNotContain(markers, marker => IsAt(marker, DepotStart));

        // Context at the start again during the shift starts no second one over the first's progress.
        CollectAndStow();
        player.Position = DepotStart;
        // Progress is kept: after one collect and stow, one pickup fewer remains, and no second
        // start ticker appears.
        Assert.DoesNotContain("Press ~INPUT_CONTEXT~ to start work", HelpTexts(Frame(Control.Context)));
        Assert.Single(Tickers, "Gruppe Shift Started");
        Assert.Equal(pickups.Length - 1, PickupBlips.Length);
    }

    [Fact]
    public void ContextAtAPickupCollectsItsMoneyButNotWhileAlreadyCarrying()
    {
        StartShift();
        Blip collected = PickupBlips[0];
        player.Position = collected.Position;
        Assert.Contains("Press ~INPUT_CONTEXT~ to collect money", HelpTexts(Frame()));
        List<(Hash Hash, object[] Arguments)> frame = Frame(Control.Context);

        Prop moneyCase = World.GetAllProps().Single();
        Assert.Equal(new Model("hei_prop_hei_security_case"), moneyCase.Model);
        // The first two arguments of the attach are the case's handle and then the player's.
        Assert.Equal(new object[] { moneyCase.Handle, player.Handle }, CallsTo(Hash.ATTACH_ENTITY_TO_ENTITY, frame).Single().Take(2));
        Assert.Contains("Money collected!", Tickers);
        Assert.False(collected.Exists());
        Assert.DoesNotContain(Markers(Frame()), marker => IsAt(marker, collected.Position));

        // The collected blip is gone, so index 0 now points to another pickup.
        Blip other = PickupBlips[0];
        player.Position = other.Position;
        Frame(Control.Context);
        Assert.Equal("Already carrying money!", Tickers.Last());
        Assert.True(other.Exists());
        Assert.Single(World.GetAllProps());
        Assert.Contains(Markers(Frame()), marker => IsAt(marker, other.Position));
    }

    [Fact]
    public void StowingEachCaseAtTheTruckRearCountsItUntilAllAreMade()
    {
        StartShift();
        int pickups = PickupBlips.Length;
        player.Position = PickupBlips[0].Position;
        Frame(Control.Context);
        player.Position = Behind(Truck, 6f);
        Assert.Contains("Press ~INPUT_CONTEXT~ to stow money", HelpTexts(Frame()));
        Frame(Control.Context);

        Assert.Empty(World.GetAllProps());
        Assert.Equal($"Collections Made: (1/{pickups})", Tickers.Last());
        // Stowing arms the event timer with a length between 15 and 45 seconds, held in
        // milliseconds.
        Assert.True((bool)Field("eventTimerActive").GetValue(job));
        Assert.InRange((int)Field("eventTimerMilliseconds").GetValue(job), 15000, 45000);
        // The end-of-shift marker stays hidden while pickups remain.
        Assert.DoesNotContain(Markers(Frame()), marker => IsAt(marker, DepotMarker));

        while (PickupBlips.Length > 0)
        {
            CollectAndStow();
        }
        Assert.Equal(new[] { $"Collections Made: ({pickups}/{pickups})", "All pickups made! Return to Depot." }, Tickers.Skip(Tickers.Count - 2));
        // Two sounds in all: the one at the start of the shift and one more by the time every
        // pickup is made.
        Assert.Equal(2, CallsTo(Hash.PLAY_SOUND_FRONTEND, Function.Calls).Count());
        // Once all pickups are made, the depot marker appears with a first scale of 3.
        Assert.Equal(3f, Markers(Frame()).Single(marker => IsAt(marker, DepotMarker))[10]);
    }

    [Fact]
    public void TheCaseIsPutAwayOnEnteringTheTruckAndTakenOutOnFootAgain()
    {
        StartShift();
        player.Position = PickupBlips[0].Position;
        Frame(Control.Context);

        player.IsOnFoot = false;
        // The Enter press and one more frame: by then the case must be gone.
        Frame(Control.Enter);
        Frame();
        Assert.Empty(World.GetAllProps());

        player.IsOnFoot = true;
        Frame();
        Assert.Single(World.GetAllProps());
        // Back on foot, the case is back in hand, and stowing it still counts.
        player.Position = Behind(Truck, 6f);
        Frame(Control.Context);
        Assert.StartsWith("Collections Made: (1/", Tickers.Last());
    }

    [Fact]
    public void RandomEventsStrikeOnTheRoadOnceTheTimerRunsOut()
    {
        StartShift();
        CollectAndStow();
        Vehicle truck = Truck;
        var seen = new HashSet<string>();
        int calls = Function.Calls.Count;
        int tickers = Tickers.Count;
        // A snapshot of the vehicles and peds before each frame, so each check below sees only
        // what that frame spawned.
        Entity[] entities = World.GetAllVehicles().Concat<Entity>(World.GetAllPeds()).ToArray();
        FireEventsUntil(() =>
        {
            List<(Hash Hash, object[] Arguments)> frame = Function.Calls.Skip(calls).ToList();
            Vehicle[] vehicles = World.GetAllVehicles().Except(entities).Cast<Vehicle>().ToArray();
            Ped[] peds = World.GetAllPeds().Except(entities).Cast<Ped>().ToArray();
            bool armed = peds.All(ped => ped.Weapons.Current != WeaponHash.Unarmed);
            // A new vehicle counts as spawned behind the player if it lies within 1 cm of the
            // point that many metres behind.
            Func<float, bool> spawnedBehind = metres => vehicles.Any(vehicle => vehicle.Position.DistanceTo(Behind(player, metres)) < 0.01f);
            // Each branch recognises one kind of event by what it spawned or called. Here it is a
            // burst of one of the truck's tyres 0, 1, 4 or 5.
            if (CallsTo(Hash.SET_VEHICLE_TYRE_BURST, frame).Any(arguments => (int)arguments[0] == truck.Handle && new[] { 0, 1, 4, 5 }.Contains((int)arguments[1])))
            {
                seen.Add("burst tyre");
            }
            if (vehicles.Length == 1 && vehicles[0].Mods.PrimaryColor == VehicleColor.MetallicBlack && peds.Length == 4 && armed && spawnedBehind(30f))
            {
                seen.Add("chase car");
            }
            if (vehicles.Length == 4 && vehicles.All(vehicle => vehicle.Model.Equals(new Model(VehicleHash.Sanchez))) && peds.Length == 4 && armed && spawnedBehind(40f))
            {
                seen.Add("bikers");
            }
            // Engine failure is the engine switched off and then on in the same frame while the
            // truck stays drivable.
            if (CallsTo(Hash.SET_VEHICLE_ENGINE_ON, frame).Select(arguments => arguments[1]).SequenceEqual(new object[] { false, true }) && !truck.IsUndriveable)
            {
                seen.Add("engine failure");
            }
            if (vehicles.Length == 3 && peds.Length == 3 && armed && spawnedBehind(20f) && Tickers.Skip(tickers).Contains("They're trying to blow the bloody doors off!"))
            {
                seen.Add("pushers");
            }
            // The baselines are reset after the checks, so the next frame is judged alone.
            calls = Function.Calls.Count;
            tickers = Tickers.Count;
            entities = World.GetAllVehicles().Concat<Entity>(World.GetAllPeds()).ToArray();
            // The events are random, so the test depends on all five kinds showing up within the
            // 2000 frames.
            return seen.Count == 5;
        });
    }

    [Fact]
    public void EndingTheShiftAtTheDepotPaysForEachDeliveryAndClearsUp()
    {
        StartShift();
        int deliveries = PickupBlips.Length;
        while (PickupBlips.Length > 0)
        {
            CollectAndStow();
        }
        // Waits until a ped other than the player exists, so the clear-up is checked with spawned
        // attackers present.
        FireEventsUntil(() => World.GetAllPeds().Length > 1);

        player.Position = DepotMarker;
        Assert.Contains("Press ~INPUT_CONTEXT~ to End Shift", HelpTexts(Frame()));
        Frame(Control.Context);

        int pay = Game.Player.Money;
        // Each delivery pays between 70% and 130% of 1200.
        Assert.InRange(pay / deliveries, (int)(1200 * 0.7f), (int)(1200 * 1.3f));
        // The total divides evenly by the number of deliveries, so every delivery paid the same
        // amount.
        Assert.Equal(0, pay % deliveries);
        Assert.Equal($"Shift ended! You earned ${pay:N0} for {deliveries} deliveries.", Tickers.Last());
        Assert.Empty(World.GetAllVehicles());
        Assert.Equal(new[] { player }, World.GetAllPeds());
        Assert.Equal("Gruppe Job", World.GetAllBlips().Single().Name);
        Assert.Contains(Markers(Frame()), marker => IsAt(marker, DepotStart));

        StartShift();
        // Starting a shift posts two tickers, "Gruppe Shift Started" and then the pickup count, so
        // the start is second from the end.
        Assert.Equal("Gruppe Shift Started", Tickers[Tickers.Count - 2]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AWreckedTruckFailsTheJobAndClearsUp(bool undriveable)
    {
        StartShift();
        player.Position = PickupBlips[0].Position;
        Frame(Control.Context);
        FireEventsUntil(() => World.GetAllPeds().Length > 1);

        // Either signal on its own must count as destroyed: the truck not drivable, or its engine
        // health at 0.
        if (undriveable)
        {
            Truck.IsDriveable = false;
        }
        else
        {
            Truck.EngineHealth = 0f;
        }
        List<(Hash Hash, object[] Arguments)> frame = Frame();

        Assert.Equal("The Stockade was destroyed. Mission failed.", Tickers.Last());
        Assert.Empty(World.GetAllVehicles());
        Assert.Empty(World.GetAllProps());
        Assert.Equal(new[] { player }, World.GetAllPeds());
        Assert.Equal("Gruppe Job", World.GetAllBlips().Single().Name);
        // The failure sound is the only sound played in that frame.
        Assert.Equal("CHECKPOINT_MISSED", CallsTo(Hash.PLAY_SOUND_FRONTEND, frame).Single()[1]);
        Assert.Contains(Markers(Frame()), marker => IsAt(marker, DepotStart));
    }

    [Fact]
    public void ContextOutsideEveryTriggerDoesNothing()
    {
        // 2.1 m from the start is out of its trigger, so no ticker appears.
        player.Position = DepotStart + new Vector3(2.1f, 0f, 0f);
        Frame(Control.Context);
        Assert.Empty(Tickers);

        StartShift();
        Blip pickup = PickupBlips[0];
        player.Position = pickup.Position + new Vector3(3.1f, 0f, 0f);
        Frame(Control.Context);
        Assert.True(pickup.Exists());

        player.Position = pickup.Position;
        Frame(Control.Context);
        int tickers = Tickers.Count;
        // 7.1 m behind the truck is 1 m beyond the 6 m at which stowing works, and standing on
        // DepotMarker with pickups left ends nothing.
        player.Position = Behind(Truck, 7.1f);
        Frame(Control.Context);
        player.Position = DepotMarker;
        Frame(Control.Context);
        Assert.Equal(tickers, Tickers.Count);
        Assert.Single(World.GetAllProps());
        Assert.Single(World.GetAllVehicles());
    }
}
