/*
 * Runs an armored-truck cash-collection job as a game script. A prompt at a fixed start point
 * spawns a Stockade and picks two to four random stops, each marked on the map and by a ground
 * marker. The player collects a case at each stop, carries it attached to the hand and stows it at
 * a point behind the truck. Once the stowed count reaches the number of pickups, a return marker
 * appears, and ending the shift there pays a randomized amount per collection. OnTick drives all
 * of this each frame from shared flags, and after each stow it may fire a delayed random event
 * such as a burst tyre, an engine cut or enemy vehicles chasing the player. EndShift and FailJob
 * both remove the truck, blips and every tracked enemy, so the next shift starts again from the
 * depot prompt.
 */
using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Collections.Generic;
using System.Drawing;
using UI = GTA.UI;

/// <summary>
/// All job state lives in these instance fields and is only changed from OnTick and the methods it
/// calls, so the flags must be reset together in EndShift or FailJob to return to the idle depot
/// prompt.
/// </summary>
public class GruppeJob : Script
{
    // Marker settings
    private Color markerColor = Color.DarkGoldenrod;
    /// <summary>
    /// When false, DrawMarker returns at once and no start, pickup or return marker is drawn, while
    /// the prompts in OnTick still work.
    /// </summary>
    private bool isMarkerVisible = true;
    /// <summary>
    /// These scales apply to the start marker; markerType also shapes the return marker, whose size
    /// comes from depotMarkerScale instead.
    /// </summary>
    private float markerScaleX = 1.5f;
    private float markerScaleY = 1.5f;
    private float markerScaleZ = 1.5f;
    private int markerType = 1;
    /// <summary>
    /// Expression-bodied, so every read builds a new vector. This one point is both where the truck
    /// spawns and where the player must come within 5 m to end the shift.
    /// </summary>
    private Vector3 depotMarkerPosition => new Vector3(-9.296679f, -724.612f, 31.9086f); // Replace with your depot coordinates
    private float depotMarkerScale = 3.0f; // Adjust as needed

    // Gruppe mission start
    private Vector3 missionStart = new Vector3(4.610864f, -724.9919f, 32.17279f);
    private Blip depotBlip;
    private Vehicle missionVehicle;
    private Blip vehicleBlip;
    private bool isOnDuty = false;
    /// <summary>
    /// Counts cases stowed this shift. It is compared against currentPickups.Count to unlock the
    /// return and multiplied into the pay, and it is reset only by EndShift and FailJob.
    /// </summary>
    private int stowedCashCount = 0;


    // Pickup locations
    private struct JobLocation
    {
        /// <summary>
        /// A value type, so each Pickup holds its own copy of the position and name taken from
        /// jobLocations.
        /// </summary>
        public Vector3 Position;
        public string Name;
        public JobLocation(Vector3 pos, string name)
        {
            Position = pos;
            Name = name;
        }
    }

    /// <summary>
    /// Candidate stops. AssignRandomJob copies and shuffles this list and takes the first two to
    /// four entries; the list holds 27 entries.
    /// </summary>
    private List<JobLocation> jobLocations = new List<JobLocation>
    {
        new JobLocation(new Vector3(-43.40593f, -1748.418f, 29.42102f), "LTD Davis"),
        new JobLocation(new Vector3(1707.134f, 4919.949f, 42.06367f), "LTD Grapeseed"),
        new JobLocation(new Vector3(-709.6757f, -904.3236f, 19.21559f), "LTD Little Seoul"),
        new JobLocation(new Vector3(-1829.181f, 798.8237f, 138.1904f), "LTD Richman Glen"),
        new JobLocation(new Vector3(147.3361f, -1045.07f, 29.36803f), "Fleeca Bank Pillbox Hill"),
        new JobLocation(new Vector3(1176.515f, 2711.735f, 38.09778f), "Fleeca Bank Grand Senora"),
        new JobLocation(new Vector3(-1211.272f, -335.3083f, 37.78394f), "Fleeca Bank Rockford"),
        new JobLocation(new Vector3(-710.3607f, -150.6861f, 37.41517f), "Ponsonbys Rockford"),
        new JobLocation(new Vector3(-164.4283f, -304.8937f, 39.73328f), "Ponsonbys Burton"),
        new JobLocation(new Vector3(-1448.001f, -236.7675f, 49.81311f), "Ponsonbys Morningwood"),
        new JobLocation(new Vector3(14.27772f, -1106.101f, 29.79703f), "Ammunation Pillbox"),
        new JobLocation(new Vector3(818.0799f, -2155.356f, 29.61901f), "Ammunation Cypress"),
        new JobLocation(new Vector3(1159.558f, -314.0573f, 69.20515f), "LTD Mirror Park"),
        new JobLocation(new Vector3(-3249.9f, 1004.318f, 12.83071f), "247 Chumash"),
        new JobLocation(new Vector3(546.2975f, 2662.829f, 42.15653f), "247 Harmony"),
        new JobLocation(new Vector3(2549.323f, 384.687f, 108.6229f), "247 Tataviam"),
        new JobLocation(new Vector3(2673.002f, 3286.687f, 55.24114f), "247 Grand Senaro"),
        new JobLocation(new Vector3(1734.705f, 6420.594f, 35.03723f), "247 Mt Chiliad"),
        new JobLocation(new Vector3(1959.134f, 3748.79f, 32.34375f), "247 Sandy Shores"),
        new JobLocation(new Vector3(28.3532f, -1339.243f, 29.49703f), "247 Strawberry"),
        new JobLocation(new Vector3(378.0297f, 333.3767f, 103.5664f), "247 Vinewood"),
        new JobLocation(new Vector3(378.0297f, 333.3767f, 103.5664f), "247 Vinewood"),
        new JobLocation(new Vector3(1169.149f, 2717.697f, 37.15768f), "Scoops Liquior Barn"),
        new JobLocation(new Vector3(-1479.083f, -375.5172f, 39.16341f), "Robs Liquior"),
        new JobLocation(new Vector3(-2959.486f, 387.1894f, 14.04337f), "Robs Liquior Banham"),
        new JobLocation(new Vector3(-1220.857f, -915.9208f, 11.32648f), "Robs Liquior Vespucci"),
        new JobLocation(new Vector3(1126.379f, -980.1122f, 45.41581f), "Robs Liquior Murrieta")
    };

    /// <summary>
    /// A reference type, so the flag and blip changed in CollectMoney stick to the entry in
    /// currentPickups that OnTick and DrawMarker iterate.
    /// </summary>
    private class Pickup
    {
        public JobLocation Location;
        public Blip PickupBlip;
        /// <summary>
        /// Once true, the pickup gets no prompt, no marker and no second collection. Entries are
        /// not removed mid-shift, so currentPickups.Count stays the target for StowMoney.
        /// </summary>
        public bool Collected;
        public Pickup(JobLocation loc)
        {
            Location = loc;
            PickupBlip = null;
            Collected = false;
        }
    }
    /// <summary>
    /// This is the per-collection pay before variance. EndShift scales it by a factor in [0.7,
    /// 1.3), so one collection pays about 840 up to just under 1560.
    /// </summary>
    private const int BasePayPerPickup = 1200; // Base pay in dollars
    private const float PayVariance = 0.3f; // +-30% variance

    // Job state
    private JobLocation currentJob;
    private Blip jobBlip;
    private Blip finishMarkerBlip;
    private bool hasActiveJob = false;
    /// <summary>
    /// Set by StowMoney once every pickup is stowed. It enables the End Shift prompt in OnTick and
    /// the yellow return marker in DrawMarker.
    /// </summary>
    private bool returnToDepot = false;
    private List<Pickup> currentPickups = new List<Pickup>();
    private List<JobLocation> currentJobPickups = new List<JobLocation>();

    // Cash carrying
    private bool isCarryingMoney = false;
    /// <summary>
    /// hasCash means a collected case has not yet been stowed, even if the prop was dropped with
    /// Enter. isCarryingMoney means a case prop is currently in hand. OnTick re-spawns the case
    /// whenever the first is true, the second is false and the player is on foot.
    /// </summary>
    private bool hasCash = false;
    /// <summary>
    /// The single prop held in the hand. Every path that removes it detaches and deletes it, then
    /// nulls the field.
    /// </summary>
    private Prop moneyCase;

    // Randomized event timer variables
    private bool eventTimerActive = false;
    /// <summary>
    /// Together with eventTimerMilliseconds this forms a one-shot delay, armed by
    /// StartRandomEventTimer and polled in OnTick.
    /// </summary>
    private System.DateTime eventStartTime;
    private int eventTimerMilliseconds = 0;
    /// <summary>
    /// The field generator is used only for the 25% roll in OnTick; the other methods create their
    /// own Random instances.
    /// </summary>
    private System.Random rnd = new System.Random();

    // Enemy spawn tracking
    private List<Vehicle> spawnedEnemyVehicles = new List<Vehicle>();
    /// <summary>
    /// Every enemy ped spawned by an event goes here and every enemy vehicle goes in the list
    /// above, so CleanupEnemyEntities can delete them at shift end or on failure.
    /// </summary>
    private List<Ped> spawnedEnemyPeds = new List<Ped>();

    /// <summary>
    /// Registers the per-frame handler and places the depot blip once when the script loads.
    /// Nothing deletes that blip, so the start point stays on the map between shifts.
    /// </summary>
    public GruppeJob()
    {
        Tick += OnTick;
        KeyUp += OnKeyUp;
        KeyDown += OnKeyDown;
        CreateDepotBlip();
    }

    /// <summary>
    /// Runs every frame and does all job logic by polling. The distances to the start point,
    /// pickups, truck rear and depot decide which help prompt shows, and a just-pressed Context
    /// control acts on it. playerPos is read once at the top, so every distance test in a frame
    /// uses the same position.
    /// </summary>
    private void OnTick(object sender, EventArgs e)
    {
        // Draw the marker every tick (even outside of active job)
        DrawMarker();

        // Depot start trigger
        Vector3 playerPos = Game.Player.Character.Position;
        // The start prompt uses missionStart, which is a different point from depotMarkerPosition,
        // where the truck spawns and the shift ends.
        float distance = playerPos.DistanceTo(missionStart);

        // Check if player is at the depot start marker
        if (distance <= 2.0f && !hasActiveJob)
        {
            // Shown only while no job is active, so StartWork cannot run a second time mid-shift.
            DisplayHelpText("Press ~INPUT_CONTEXT~ to start work");
            if (Game.IsControlJustPressed(GTA.Control.Context))
            {
                StartWork();
            }
        }
        // -- Gruppe Job activity --
        if (hasActiveJob)
        {
            // Fail if vehicle has died
            if (missionVehicle != null && missionVehicle.Exists())
            {
                // Either condition fails the job. FailJob deletes the truck, so this check is
                // skipped on later frames.
                if (!missionVehicle.IsDriveable || missionVehicle.EngineHealth <= 0.0f)
                {
                    FailJob("The Stockade was destroyed. Mission failed.");
                }
            }

            // Pick up job pay location
            foreach (var pickup in currentPickups)
            {
                if (!pickup.Collected)
                {
                    float dist = playerPos.DistanceTo(pickup.Location.Position);
                    // The prompt appears within 3 m of an uncollected pickup. CollectMoney itself
                    // rejects the press while a case is already in hand.
                    if (dist <= 3.0f)
                    {
                        // Display help text
                        DisplayHelpText("Press ~INPUT_CONTEXT~ to collect money");

                        // Check if the correct key (E) is pressed
                        if (Game.IsControlJustPressed(GTA.Control.Context))
                        {
                            CollectMoney(pickup);
                        }
                    }
                }
            }

            // Stowing money if close to the back of the vehicle.
            if (isCarryingMoney && missionVehicle != null && missionVehicle.Exists())
            {
                // The stow point lies 5 m back along the truck's centre line, and the prompt shows
                // within a 2 m radius of it.
                Vector3 backRight = GetStockadeRearPosition();
                float distToRearRight = playerPos.DistanceTo(backRight);
                if (distToRearRight <= 2.0f)
                {
                    DisplayHelpText("Press ~INPUT_CONTEXT~ to stow money");
                    if (Game.IsControlJustPressed(GTA.Control.Context))
                    {
                        StowMoney();
                    }
                }
            }

            bool isOnFoot = Game.Player.Character.IsOnFoot;

            // If player presses Enter while carrying money, drop the cash.
            if (isCarryingMoney && Game.IsControlJustPressed(GTA.Control.Enter))
            {
                // Delete the attached object if it exists
                if (moneyCase != null && moneyCase.Exists())
                {
                    // Dropping clears only isCarryingMoney and leaves hasCash true. The re-spawn
                    // check below therefore runs in this same frame whenever the player is on
                    // foot.
                    moneyCase.Detach();
                    moneyCase.Delete();
                    moneyCase = null;
                }

                // Reset the carrying flag
                isCarryingMoney = false;
            }

            // Pick up cash from the Stockade.
            if (isOnFoot && !isCarryingMoney && hasCash)
            {
                // Restores a case that was dropped. SpawnAndAttachMoneyCase sets isCarryingMoney,
                // so this fires once rather than every frame, unless the prop fails to spawn; in
                // that case it is retried on each frame.
                SpawnAndAttachMoneyCase();
            }

            // Check for end mission when all pay pickups finished
            if (returnToDepot && missionVehicle != null && missionVehicle.Exists())
            {
                // A 5 m radius around depotMarkerPosition, wider than the other prompts. The truck
                // must still exist but does not need to be nearby.
                float dist = Game.Player.Character.Position.DistanceTo(depotMarkerPosition);
                if (dist <= 5.0f)
                {
                    DisplayHelpText("Press ~INPUT_CONTEXT~ to End Shift");
                    if (Game.IsControlJustPressed(GTA.Control.Context))
                    {
                        EndShift();
                    }
                }
            }


            // Start Random Event timer
            if (eventTimerActive)
            {
                // The elapsed time is measured in real time from DateTime.Now rather than game
                // time.
                double elapsedMs = (DateTime.Now - eventStartTime).TotalMilliseconds;
                if (elapsedMs >= eventTimerMilliseconds)
                {
                    // Cleared before the roll, so each armed timer gives exactly one 25% chance.
                    // Another roll needs another StowMoney.
                    eventTimerActive = false;
                    bool eventTriggered = rnd.NextDouble() < 0.25; // 25% chance
                    if (eventTriggered)
                    {
                        TriggerRandomEvent();
                    }
                }
            }
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {

    }

    private void OnKeyUp(object sender, KeyEventArgs e)
    {

    }

    /// <summary>
    /// The blip sits on missionStart, the start prompt, not on the spawn and return point.
    /// </summary>
    private void CreateDepotBlip()
    {
        depotBlip = World.CreateBlip(missionStart);
        depotBlip.Sprite = BlipSprite.DollarSign;
        depotBlip.Color = BlipColor.Green; // Green
        depotBlip.Scale = 1.0f;
        depotBlip.IsShortRange = true;
        depotBlip.Name = "Gruppe Job";
    }

    /// <summary>
    /// Order matters here. The truck is spawned before pickups are assigned, and AssignRandomJob is
    /// what sets hasActiveJob, which hides the start prompt from the next frame on.
    /// </summary>
    private void StartWork()
    {
        UI.Notification.PostTicker("Gruppe Shift Started", true, false);
        isOnDuty = true;
        // Spawn the Stockade
        SpawnMissionVehicle();
        // Assign random job pickup
        AssignRandomJob();

        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "BASE_JUMP_PASSED", "HUD_AWARDS", 1);
    }

    private void SpawnMissionVehicle()
    {
        Vector3 spawnPosition = depotMarkerPosition; // Heliport Back
        float spawnHeading = 159.5512f; // Keep whatever heading it's given.

        // Ensure there isn't an existing vehicle
        if (missionVehicle != null && missionVehicle.Exists())
        {
            // Deleting any previous truck keeps only one mission vehicle alive.
            missionVehicle.Delete();
            missionVehicle = null;
        }

        Model StockadeModel = new Model(VehicleHash.Stockade);

        // Request Stockade
        StockadeModel.Request(1000);
        // Request waits up to 1000 ms for the model. If the model is still not usable, no truck is
        // made and missionVehicle stays null, so the truck-dependent stow and end-shift checks in
        // OnTick cannot pass.
        if (StockadeModel.IsInCdImage && StockadeModel.IsValid)
        {
            missionVehicle = World.CreateVehicle(StockadeModel, spawnPosition, spawnHeading);

            vehicleBlip = missionVehicle.AddBlip();
            vehicleBlip.Sprite = BlipSprite.ArmoredTruck;
            vehicleBlip.Color = BlipColor.Yellow;
            vehicleBlip.Scale = 0.9f;
            vehicleBlip.Name = "Gruppe: Armored Truck";
        }

        // Releases the model request whether or not the truck was created; the spawned vehicle
        // itself remains.
        StockadeModel.MarkAsNoLongerNeeded();
    }

    private void AssignRandomJob()
    {
        currentPickups.Clear();

        // Randomly select 2-4 locations
        System.Random rnd = new System.Random();
        // Random.Next excludes its upper bound. With 27 locations the bound is Math.Min(5, 28) =
        // 5, giving 2, 3 or 4 pickups. The loop below needs that many entries, so the list must
        // hold at least two.
        int pickupcount = rnd.Next(2, Math.Min(5, jobLocations.Count + 1));

        // Shuffle indexes randomization for now. 
        List<JobLocation> shuffled = new List<JobLocation>(jobLocations);
        // Sorts the copy with a comparer that returns -1, 0 or 1 at random to scramble it;
        // jobLocations itself keeps its order.
        shuffled.Sort((a, b) => rnd.Next(-1, 2));

        for (int i = 0; i < pickupcount; i++)
        {

            // Each pickup gets its own blip, named after the location, which CollectMoney deletes
            // on collection.
            Pickup pickup = new Pickup(shuffled[i]);

            // Mark store
            pickup.PickupBlip = World.CreateBlip(pickup.Location.Position);
            pickup.PickupBlip.Sprite = BlipSprite.DollarSign;
            pickup.PickupBlip.Color = BlipColor.Yellow;
            pickup.PickupBlip.Scale = 0.8f;
            pickup.PickupBlip.Name = "Gruppe: " + pickup.Location.Name;

            currentPickups.Add(pickup);
        }
        // Setting this flag hands control to the active-job branch of OnTick and switches
        // DrawMarker from the start marker to pickup markers.
        hasActiveJob = true;
        UI.Notification.PostTicker($"New Job Assigned: {pickupcount} pickups", true, false);
    }

    // Mark collected and spawn & attach money case
    private void CollectMoney(Pickup pickup)
    {
        // Only one case can be held at a time. This pickup stays uncollected and keeps its blip
        // until the carried case is stowed or dropped.
        if (isCarryingMoney)
        {
            UI.Notification.PostTicker("Already carrying money!", true, false);
            return;
        }
        if (pickup.Collected) return;

        // The flags are set before the prop is spawned, so they stay set even if the spawn fails.
        hasCash = true;
        isCarryingMoney = true;

        SpawnAndAttachMoneyCase();

        // Marking the pickup collected removes its prompt and marker from the next frame. The
        // entry stays in currentPickups, so the total used by StowMoney is unchanged.
        pickup.Collected = true;
        if (pickup.PickupBlip != null && pickup.PickupBlip.Exists())
        {
            pickup.PickupBlip.Delete();
            pickup.PickupBlip = null;
        }
    }

    // Spawn money case and attach it to the player
    private void SpawnAndAttachMoneyCase()
    {
        // Any existing case is deleted first, so moneyCase tracks at most one prop.
        if (moneyCase != null && moneyCase.Exists())
        {
            moneyCase.Delete();
        }

        // Created at the player's position as a dynamic prop without ground placement, then
        // attached straight away.
        moneyCase = World.CreateProp(new Model("hei_prop_hei_security_case"), Game.Player.Character.Position, true, false);

        if (moneyCase != null && moneyCase.Exists())
        {
            AttachObjectToPlayer(moneyCase);
            isCarryingMoney = true;
            // This notice also appears when OnTick re-spawns a dropped case, not only on a fresh
            // collection.
            UI.Notification.PostTicker("Money collected!", true, false);
        }
        else
        {
            UI.Notification.PostTicker("Failed to spawn money case.", true, false);
        }
    }

    private void AttachObjectToPlayer(Prop attachedObject)
    {
        if (attachedObject != null && attachedObject.Exists())
        {
            // The bone index is looked up from the bone id so the attachment follows the hand
            // through animations.
            int boneIndex = Function.Call<int>(Hash.GET_PED_BONE_INDEX, Game.Player.Character.Handle, 57005); // SKEL_R_Hand

            // The offsets 0.25, 0.03 and -0.04 m and the rotations -120, 90 and 180 degrees are
            // relative to the hand bone. The trailing arguments keep collision on, mark the target
            // as a ped and fix the rotation.
            Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY,
                attachedObject.Handle,
                Game.Player.Character.Handle,
                boneIndex,
                0.25f,
                0.03f,
                -0.04f,
                -120.0f,
                90.0f,
                180.0f,
                false,
                false,
                true,
                true,
                2,
                true
            );
        }
        else
        {
            UI.Notification.PostTicker("Failed to attach object to player.", true, false);
        }
    }

    private Vector3 GetStockadeRearPosition()
    {
        // Returns Vector3.Zero when there is no truck. OnTick only calls this after checking that
        // the truck exists, so the origin never becomes a stow point.
        if (missionVehicle == null || !missionVehicle.Exists()) return Vector3.Zero;

        Vector3 vehicleForward = missionVehicle.ForwardVector;
        float distanceBehind = 5.0f; // Adjust as left/right if needed

        // Example: a truck at (100, 200, 30) facing north, with forward (0, 1, 0), gives (100,
        // 195, 30). That point is 5 m straight behind its centre with no sideways offset.
        Vector3 rearRight = missionVehicle.Position - (vehicleForward * distanceBehind);
        // Z is forced back to the truck's height so that a truck tilted nose-up or nose-down does
        // not raise or sink the point.
        rearRight.Z = missionVehicle.Position.Z; // Align to ground
        return rearRight;
    }

    // Drop money case and update stowed cash count
    private void StowMoney()
    {
        // Delete the money case
        if (moneyCase != null && moneyCase.Exists())
        {
            moneyCase.Detach();
            moneyCase.Delete();
            moneyCase = null;
        }

        // Update basic flags and counter
        isCarryingMoney = false;
        hasCash = false;
        // Example: with 3 pickups the notices read (1/3), (2/3) and (3/3), and the third stow sets
        // returnToDepot.
        stowedCashCount++;

        UI.Notification.PostTicker($"Collections Made: ({stowedCashCount}/{currentPickups.Count})", true, false);

        // All cash collected, head back to the depot.
        if (stowedCashCount >= currentPickups.Count)
        {
            returnToDepot = true;
            UI.Notification.PostTicker("All pickups made! Return to Depot.", true, false);
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "BASE_JUMP_PASSED", "HUD_AWARDS", 1);
        }
        // Runs after every stow, including the last one, and replaces any timer still pending, so
        // only the most recent stow's delay counts.
        StartRandomEventTimer();
    }

    private void TriggerRandomEvent()
    {

        // A fresh local generator shadows the field for every roll in this method.
        System.Random rnd = new System.Random();
        // Next(1, 6) yields 1 to 5, one value per case below, each equally likely.
        int eventType = rnd.Next(1, 6); // 1 to 5 for now.

        switch (eventType)
        {

            // Event 1: Flat Tire
            case 1:

                if (missionVehicle != null && missionVehicle.Exists())
                {
                    // Tires: 0 = Front Left, 1 = Front Right, 4 = Rear Left, 5 = Rear Right
                    int[] validTires = { 0, 1, 4, 5 };
                    // rnd.Next(4) picks one of the four listed indices, so indices 2 and 3 are
                    // never chosen.
                    int selectedTire = validTires[rnd.Next(validTires.Length)];

                    // Burst the tire
                    Function.Call(Hash.SET_VEHICLE_TYRE_BURST, missionVehicle.Handle, selectedTire, true, 1000.0f);
                }

                break;

            // Event 2: Miami Vice
            case 2:

                Vector3 playerPos = Game.Player.Character.Position;
                // The spawn point is 30 m opposite the player's facing direction, and the car
                // takes the player's heading, so it starts behind the player pointing the same
                // way.
                Vector3 spawnOffset = Game.Player.Character.ForwardVector * -30f; // 30 meters behind
                Vector3 spawnPos = playerPos + spawnOffset;

                // Park your bloody cars                 
                VehicleHash[] chaseVehicles = new VehicleHash[]
                {
                VehicleHash.Baller,
                (VehicleHash)1645267888,
                VehicleHash.Cavalcade,
                VehicleHash.Intruder,
                VehicleHash.Stanier
                };

                VehicleHash chosenVehicle = chaseVehicles[rnd.Next(chaseVehicles.Length)];

                Model vehicleModel = new Model(chosenVehicle);
                int relationshipGroup = -1033021910;
                int playerRelationshipGroup = Function.Call<int>(Hash.GET_PED_RELATIONSHIP_GROUP_HASH, Game.Player.Character.Handle);

                // Load model and create vehicle
                vehicleModel.Request(1000);

                // Everything below depends on the model loading within the 1000 ms request;
                // otherwise this event spawns nothing.
                if (vehicleModel.IsInCdImage && vehicleModel.IsValid)
                {
                    // Create car
                    Vehicle chaseVehicle = World.CreateVehicle(vehicleModel, spawnPos, Game.Player.Character.Heading);
                    // Tracked at once so CleanupEnemyEntities removes the car even if later steps
                    // stop partway.
                    spawnedEnemyVehicles.Add(chaseVehicle);
                    vehicleModel.MarkAsNoLongerNeeded();

                    // Paint that shit black
                    chaseVehicle.Mods.PrimaryColor = VehicleColor.MetallicBlack;
                    chaseVehicle.Mods.SecondaryColor = VehicleColor.MetallicBlack;

                    // Car trouble
                    chaseVehicle.IsPersistent = false;
                    Function.Call((Hash)0x31B927BBC44156CD, chaseVehicle.Handle, false);

                    // Fellas
                    Model pedModel = new Model((PedHash)0xF42EE883);
                    pedModel.Request(1000);

                    Ped driverPed = chaseVehicle.CreatePedOnSeat(VehicleSeat.Driver, pedModel);
                    Ped passengerPed = chaseVehicle.CreatePedOnSeat(VehicleSeat.Passenger, pedModel);
                    Ped backLeftPed = chaseVehicle.CreatePedOnSeat(VehicleSeat.LeftRear, pedModel);
                    Ped backRightPed = chaseVehicle.CreatePedOnSeat(VehicleSeat.RightRear, pedModel);

                    spawnedEnemyPeds.Add(driverPed);
                    spawnedEnemyPeds.Add(passengerPed);
                    spawnedEnemyPeds.Add(backLeftPed);
                    spawnedEnemyPeds.Add(backRightPed);

                    pedModel.MarkAsNoLongerNeeded();

                    Ped[] peds = { driverPed, passengerPed, backLeftPed, backRightPed };
                    foreach (Ped ped in peds)
                    {
                        if (ped != null && ped.Exists())
                        {
                            ped.IsPersistent = true;
                        }
                    }

                    // All four occupants share the same group value that case 5 gives its drivers.
                    driverPed.RelationshipGroup = relationshipGroup;
                    passengerPed.RelationshipGroup = relationshipGroup;
                    backLeftPed.RelationshipGroup = relationshipGroup;
                    backRightPed.RelationshipGroup = relationshipGroup;

                    // Make em shoot things
                    driverPed.Weapons.Give(WeaponHash.Pistol, 999, true, true);
                    passengerPed.Weapons.Give(WeaponHash.Pistol, 999, true, true);
                    backLeftPed.Weapons.Give(WeaponHash.AssaultSMG, 999, true, true);
                    backRightPed.Weapons.Give(WeaponHash.AssaultSMG, 999, true, true);

                    // Let's get them started
                    driverPed.Task.VehicleChase(Game.Player.Character);
                    passengerPed.Task.Combat(Game.Player.Character, TaskCombatFlags.None, (TaskThreatResponseFlags)16);
                    backLeftPed.Task.Combat(Game.Player.Character, TaskCombatFlags.None, (TaskThreatResponseFlags)16);
                    backRightPed.Task.Combat(Game.Player.Character, TaskCombatFlags.None, (TaskThreatResponseFlags)16);

                    // Make em drive like psychos
                    driverPed.DrivingAggressiveness = 1.0f;
                    driverPed.MaxDrivingSpeed = 50f;
                }

                break;

            // Event 3: Multiple Enemies in the way.
            case 3:
                Vector3 basePos = Game.Player.Character.Position;
                Vector3 behindOffset = Game.Player.Character.ForwardVector * -40f;
                Vector3 anchorPos = basePos + behindOffset;

                int customRelationshipGroup = 296331235;
                int playerGroup = Function.Call<int>(Hash.GET_PED_RELATIONSHIP_GROUP_HASH, Game.Player.Character.Handle);

                // Relationships between groups are one-way, so both directions are set to make the
                // spawned group and the player's group hostile to each other.
                Function.Call(Hash.SET_RELATIONSHIP_BETWEEN_GROUPS, 5, customRelationshipGroup, playerGroup);
                Function.Call(Hash.SET_RELATIONSHIP_BETWEEN_GROUPS, 5, playerGroup, customRelationshipGroup);

                // Model the chariot
                Model bikeModel = new Model(VehicleHash.Sanchez);
                Model enemyPedModel = new Model((PedHash)653210662);
                bikeModel.Request(1000);
                enemyPedModel.Request(1000);

                if (bikeModel.IsInCdImage && bikeModel.IsValid && enemyPedModel.IsInCdImage && enemyPedModel.IsValid)
                {
                    // Four bikes are placed at 0, 3, 6 and 9 m to the player's right of an anchor
                    // 40 m behind. Each is given the heading opposite to the player's own.
                    for (int i = 0; i < 4; i++)
                    {
                        // Spread the vehicles out to the side
                        Vector3 horizontalOffset = anchorPos + Game.Player.Character.RightVector * (i * 3.0f);

                        // Spawn facing the player
                        Vehicle enemyVehicle = World.CreateVehicle(bikeModel, horizontalOffset, Game.Player.Character.Heading + 180f);
                        // Added before the existence check, so the list may hold a failed handle;
                        // CleanupEnemyEntities skips any that do not exist.
                        spawnedEnemyVehicles.Add(enemyVehicle);

                        if (enemyVehicle != null && enemyVehicle.Exists())
                        {
                            enemyVehicle.IsPersistent = false;

                            // More dudes
                            Ped enemyDriver = enemyVehicle.CreatePedOnSeat(VehicleSeat.Driver, enemyPedModel);
                            spawnedEnemyPeds.Add(enemyDriver);

                            // Setup is skipped when the driver fails to spawn, leaving an empty
                            // bike that is still tracked for cleanup.
                            if (enemyDriver != null && enemyDriver.Exists())
                            {
                                enemyDriver.RelationshipGroup = customRelationshipGroup;
                                enemyDriver.Weapons.Give(WeaponHash.MicroSMG, 999, true, true);
                                enemyDriver.IsPersistent = true;

                                // Combat settings
                                Function.Call((Hash)0x54C7C4A94367717E, enemyDriver.Handle, true, 4096, 0);
                                Function.Call((Hash)0x26D83693ED99291C, enemyDriver.Handle, 2, true);
                                Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, enemyDriver.Handle, 46, true);
                                Function.Call(Hash.SET_PED_COMBAT_MOVEMENT, enemyDriver.Handle, 2);
                                Function.Call(Hash.SET_PED_COMBAT_RANGE, enemyDriver.Handle, 2);
                                Function.Call(Hash.SET_PED_TARGET_LOSS_RESPONSE, enemyDriver.Handle, 1);
                                Function.Call((Hash)0xDBA71115ED9941A6, enemyDriver.Handle, 3);

                                // Chase them, keep moving to around 60 for some banger action.
                                enemyDriver.Task.VehicleChase(Game.Player.Character);
                                enemyDriver.DrivingAggressiveness = 1.0f;
                                enemyDriver.MaxDrivingSpeed = 60f;
                            }

                            enemyVehicle.Mods.PrimaryColor = (VehicleColor)89;
                            enemyVehicle.Mods.SecondaryColor = (VehicleColor)89;
                        }
                    }
                }

                // Both models are released after the loop, whether or not they loaded.
                bikeModel.MarkAsNoLongerNeeded();
                enemyPedModel.MarkAsNoLongerNeeded();

                break;

            // Event 4: Vehicle Failure - the engine cuts out for a while.
            case 4:
                if (missionVehicle != null && missionVehicle.Exists())
                {
                    Vehicle Stockade = missionVehicle;

                    // Kill the engine
                    Function.Call(Hash.SET_VEHICLE_ENGINE_ON, Stockade.Handle, false, true, true);
                    Stockade.IsUndriveable = true;
                    // Script.Wait pauses this script inside the current tick for 10000 to 15999
                    // ms, so OnTick's prompts, markers and checks all stop until the engine is
                    // restored. As a result, the truck-destroyed check never sees the temporary
                    // undriveable state.
                    Script.Wait(rnd.Next(10000, 16000)); // 10-16 seconds
                    Function.Call(Hash.SET_VEHICLE_ENGINE_ON, Stockade.Handle, true, true, false);
                    Stockade.IsUndriveable = false;
                }

                break;

            // Event 5 - Pusher cars chasing the truck.
            case 5:

                UI.Notification.PostTicker("They're trying to blow the bloody doors off!", true, false);

                VehicleHash pusherVehicle = (VehicleHash)628003514;

                // Indexed by the loop counter, so each of the three cars gets its own colour.
                VehicleColor[] pusherColors = new VehicleColor[]
                {
                (VehicleColor)35,
                (VehicleColor)111,
                (VehicleColor)64
                };

                int pusherRelationshipGroup = -1033021910;

                // The model is requested and released once per car inside the loop.
                for (int i = 0; i < 3; i++) // 3 vehicles pushing
                {
                    Vector3 GTAOnlinePusherCar = Game.Player.Character.Position - Game.Player.Character.ForwardVector * 20f; // 20m behind
                    Vector3 offset = GTAOnlinePusherCar + Game.Player.Character.RightVector * ((i - 1) * 3.0f); // -3, 0, +3 m to side
                    Model pusherModel = new Model(pusherVehicle);
                    pusherModel.Request(1000);

                    if (pusherModel.IsInCdImage && pusherModel.IsValid)
                    {
                        Vector3 toPlayer = Game.Player.Character.Position - offset;
                        // The heading comes from the 2D vector toward the player, so each car
                        // starts pointed at the player rather than along the player's heading.
                        float heading = Function.Call<float>(Hash.GET_HEADING_FROM_VECTOR_2D, toPlayer.X, toPlayer.Y);

                        Vehicle pusherVeh = World.CreateVehicle(pusherModel, offset, heading);
                        spawnedEnemyVehicles.Add(pusherVeh);
                        pusherModel.MarkAsNoLongerNeeded();

                        pusherVeh.Mods.PrimaryColor = pusherColors[i];
                        pusherVeh.Mods.SecondaryColor = pusherColors[i];

                        // Unlike the other events' enemy vehicles, these are persistent;
                        // CleanupEnemyEntities still deletes them through the tracking list.
                        pusherVeh.IsPersistent = true;

                        Function.Call((Hash)0x31B927BBC44156CD, pusherVeh.Handle, false);

                        Model bodyguardPed = new Model((PedHash)1657546978);
                        bodyguardPed.Request(1000);

                        Ped pusherDriver = pusherVeh.CreatePedOnSeat(VehicleSeat.Driver, bodyguardPed);
                        spawnedEnemyPeds.Add(pusherDriver);

                        bodyguardPed.MarkAsNoLongerNeeded();

                        pusherDriver.IsPersistent = true;
                        pusherDriver.RelationshipGroup = pusherRelationshipGroup;
                        pusherDriver.Weapons.Give(WeaponHash.Pistol, 999, true, true);

                        pusherDriver.Task.VehicleChase(Game.Player.Character);
                        pusherDriver.DrivingAggressiveness = 1.0f;
                        pusherDriver.MaxDrivingSpeed = 60f;
                    }
                }
                break;
        }
    }

    // End the job and reward the player
    private void EndShift()
    {
        int cashStowed = stowedCashCount;

        if (cashStowed > 0)
        {
            // Base payment with random variance and pay per collection with those lovely zeroes after it.
            double random = new Random().NextDouble();
            // Example: NextDouble 0.5 gives 1.0 + (0.5 × 0.6 − 0.3) = 1.0, so pay is 1200 per
            // collection and 3600 for three. 0.0 gives about 840 per collection, and values near
            // 1.0 approach 1560.
            float variance = 1.0f + ((float)(random * (PayVariance * 2) - PayVariance));
            // The cast truncates toward zero, and one per-collection amount applies to every stow
            // in the shift.
            int paypickup = (int)(BasePayPerPickup * variance);
            int totalPay = paypickup * cashStowed;

            Game.Player.Money += totalPay;

            // A happy little chime
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "BASE_JUMP_PASSED", "HUD_AWARDS", 1);
            UI.Notification.PostTicker($"Shift ended! You earned ${totalPay:N0} for {cashStowed} deliveries.", true, false);
        }
        else
        {
            UI.Notification.PostTicker($"Shift ended! You had no deliveries.", true, false);
        }

        // Reset Job and Helpers
        hasActiveJob = false;
        returnToDepot = false;

        stowedCashCount = 0;
        // Pickup blips need no deletion, since each was removed when its pickup was collected and
        // every stow needed a collection.
        currentPickups.Clear();

        // Delete or hide Stockade
        if (missionVehicle != null && missionVehicle.Exists())
        {
            missionVehicle.Delete();
            missionVehicle = null;
        }

        if (vehicleBlip != null && vehicleBlip.Exists())
        {
            vehicleBlip.Delete();
            vehicleBlip = null;
        }

        if (jobBlip != null && jobBlip.Exists())
        {
            jobBlip.Delete();
            jobBlip = null;
        }

        CleanupEnemyEntities();
    }

    // Job failure, reset everything on failure.
    private void FailJob(string message)
    {
        // Unlike EndShift, no pay is given. Pickup blips, the carried case and the carry flags are
        // cleared, because a failure can happen mid-collection.
        UI.Notification.PostTicker(message, true, false);

        if (missionVehicle != null && missionVehicle.Exists())
        {
            missionVehicle.Delete();
            missionVehicle = null;
        }

        if (moneyCase != null && moneyCase.Exists())
        {
            moneyCase.Detach();
            moneyCase.Delete();
            moneyCase = null;
        }

        // Blips of uncollected pickups are still on the map and have to be deleted here.
        foreach (var pickup in currentPickups)
        {
            if (pickup.PickupBlip != null && pickup.PickupBlip.Exists())
            {
                pickup.PickupBlip.Delete();
            }
        }
        currentPickups.Clear();

        if (finishMarkerBlip != null && finishMarkerBlip.Exists())
        {
            finishMarkerBlip.Delete();
            finishMarkerBlip = null;
        }

        hasActiveJob = false;
        returnToDepot = false;

        // The carry flags are reset so the next shift does not begin by re-spawning a case.
        isCarryingMoney = false;
        hasCash = false;
        stowedCashCount = 0;

        CleanupEnemyEntities();

        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CHECKPOINT_MISSED", "HUD_MINI_GAME_SOUNDSET", false);
    }

    // Start a random events between 15-45 seconds.
    private void StartRandomEventTimer()
    {
        eventTimerActive = false;
        eventTimerMilliseconds = 0;
        eventStartTime = DateTime.MinValue;  // Reset to avoid confusion

        System.Random rnd = new System.Random();

        // Next(15, 45) gives 15 to 44 whole seconds, which is 15000 to 44000 ms.
        eventTimerMilliseconds = rnd.Next(15, 45) * 1000;
        // The start time is set before activation, so OnTick never measures from
        // DateTime.MinValue.
        eventStartTime = DateTime.Now;
        eventTimerActive = true;
    }


    // Remove spawned enemies and their vehicles
    private void CleanupEnemyEntities()
    {
        // Tasks are cleared before deletion. Each list is emptied afterwards so the same handles
        // are not deleted again next shift.
        foreach (var ped in spawnedEnemyPeds)
        {
            if (ped != null && ped.Exists())
            {
                ped.Task.ClearAll();
                ped.Delete();
            }
        }
        spawnedEnemyPeds.Clear();

        foreach (var vehicle in spawnedEnemyVehicles)
        {
            if (vehicle != null && vehicle.Exists())
            {
                vehicle.Delete();
            }
        }
        spawnedEnemyVehicles.Clear();
    }

    private void DrawMarker()
    {
        if (!isMarkerVisible) return; // Check the visibility flag

        // Draw the starting depot marker only if NO active job
        if (!hasActiveJob)
        {
            // Markers last one frame, which is why DrawMarker runs on every tick. Each marker is
            // drawn 1 m below its stored point.
            float depotZ = missionStart.Z - 1f;

            Function.Call(Hash.DRAW_MARKER,
                markerType,
                missionStart.X,
                missionStart.Y,
                depotZ,
                0f, 0f, 0f, // Direction
                0f, 0f, 0f, // Rotation
                markerScaleX,
                markerScaleY,
                markerScaleZ,
                markerColor.R,
                markerColor.G,
                markerColor.B,
                markerColor.A,
                false, // Bob up and down
                true, // Face camera
                2, // Draw on entities (2=normally)
                false, // Rotate
                null, null, false
            );
        }

        // Draw pickup location markers for active job
        if (hasActiveJob)
        {
            // Only uncollected pickups get a marker, so each marker disappears on the frame after
            // its pickup is collected.
            foreach (var pickup in currentPickups)
            {
                if (!pickup.Collected)
                {
                    Vector3 pickupPos = pickup.Location.Position;
                    float pickupZ = pickupPos.Z - 1f;

                    Function.Call(Hash.DRAW_MARKER,
                        1,
                        pickupPos.X,
                        pickupPos.Y,
                        pickupZ,
                        0f, 0f, 0f, // Direction
                        0f, 0f, 0f, // Rotation
                        1.0f, // Scale size,
                        1.0f,
                        1.0f,
                        255,  // R
                        215,  // G
                        0, // B
                        200,  // A - Transparent-ish
                        false,
                        true,
                        2,
                        false,
                        null, null, false
                    );
                }
            }
        }

        // Depot marker - Yellow for a bit of overkill
        if (returnToDepot)
        {
            // Drawn alongside the pickup loop while returnToDepot is set, and sized by
            // depotMarkerScale, which makes it larger than the start marker.
            float returnZ = depotMarkerPosition.Z - 1f;

            Function.Call(Hash.DRAW_MARKER,
                markerType,
                depotMarkerPosition.X,
                depotMarkerPosition.Y,
                returnZ,
                0f, 0f, 0f, // Direction
                0f, 0f, 0f, // Rotation
                depotMarkerScale,
                depotMarkerScale,
                depotMarkerScale,
                255,
                215,
                0,
                200,
                false,
                true,
                2,
                false,
                null, null, false
            );
        }
    }

    // Help Text Overlay
    private void DisplayHelpText(string text)
    {
        // The caller's text is passed as the single component of a plain string help message.
        // OnTick calls this every frame while in range, so the prompt stays up only as long as the
        // condition holds.
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, false, true, -1);
    }
}
