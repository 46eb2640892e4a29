/*
 * Reads launch and mode settings from ConsoleSetting.json in the current working directory, or
 * uses defaults (launch allowed, Managed) when the file is absent. Every call rereads the file,
 * while ConsoleMode captures Mode once when it is constructed.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Utility
{
    /// <summary>
    /// Modes are written and read as the names "Managed" and "Self".
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ConsoleModeType
    {
        Managed,
        Self
    }

    public interface IConsoleMode
    {
        ConsoleModeType Mode { get; }
    }

    public class ConsoleMode : IConsoleMode
    {
        public ConsoleModeType Mode { get; } = ConsoleSettingUtility.Read().Mode;
    }

    public static class ConsoleSettingUtility
    {
        private const string SettingFileName = "ConsoleSetting.json";

        internal record ConsoleSetting(bool AllowToLaunch = true, ConsoleModeType Mode = ConsoleModeType.Managed);

        public static bool IsAllowToLaunch()
        {
            return Read().AllowToLaunch;
        }

        internal static ConsoleSetting Read()
        {
            // The relative name resolves against the current directory, not the application
            // folder.
            return File.Exists(SettingFileName) ? JsonSerializer.Deserialize<ConsoleSetting>(File.ReadAllText(SettingFileName)) : new ConsoleSetting();
        }
    }
}
