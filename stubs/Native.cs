// A stand-in for ScriptHookVDotNet v3's GTA.Native and GTA.UI, the GTA V script host's API: not the game.
// The game's natives do not run here: each call is recorded and written to standard output, and so is each ticker.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GTA.Native
{
    /// <summary>
    /// These members count up from zero. In the host, each Hash value is the native's own hash.
    /// </summary>
    public enum Hash : ulong
    {
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        ATTACH_ENTITY_TO_ENTITY,
        BEGIN_TEXT_COMMAND_DISPLAY_HELP,
        DRAW_MARKER,
        END_TEXT_COMMAND_DISPLAY_HELP,
        GET_HEADING_FROM_VECTOR_2D,
        GET_PED_BONE_INDEX,
        GET_PED_RELATIONSHIP_GROUP_HASH,
        PLAY_SOUND_FRONTEND,
        SET_PED_COMBAT_ATTRIBUTES,
        SET_PED_COMBAT_MOVEMENT,
        SET_PED_COMBAT_RANGE,
        SET_PED_TARGET_LOSS_RESPONSE,
        SET_RELATIONSHIP_BETWEEN_GROUPS,
        SET_VEHICLE_ENGINE_ON,
        SET_VEHICLE_TYRE_BURST
    }

    public sealed class InputArgument
    {
        internal readonly object Value;

        private InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
    }

    public static class Function
    {
        public static readonly List<(Hash Hash, object[] Arguments)> Calls = new List<(Hash Hash, object[] Arguments)>();

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            object[] values = arguments.Select(argument => argument?.Value).ToArray();
            Calls.Add((hash, values));
            Console.WriteLine($"{hash}({string.Join(", ", values.Select(value => Convert.ToString(value ?? "null", CultureInfo.InvariantCulture)))})");
        }

        // The game's answer is not had here: the call returns the type's default.
        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            Call(hash, arguments);
            return default(T);
        }
    }
}

namespace GTA.UI
{
    public static class Notification
    {
        public static readonly List<string> Tickers = new List<string>();

        public static void PostTicker(string message, bool isImportant, bool cacheMessage)
        {
            Tickers.Add(message);
            Console.WriteLine($"ticker: {message}");
        }
    }
}
