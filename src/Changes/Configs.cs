/*
 * Declares one on/off toggle per hex and binds each one to the BepInEx config file. Every toggle
 * gets its own section named after its hex, shares the key "Enable Changes" and defaults to true.
 * The properties stay null until SetupConfig runs, so any code that reads them has to run after
 * it.
 */
using BepInEx.Configuration;

namespace BetterHexes.Changes
{
    public class Configs
    {
        /// <summary>
        /// Each property holds the entry returned by Bind, so reading Value gives the user's saved
        /// setting rather than a copy taken at startup.
        /// </summary>
        public static ConfigEntry<bool> painEnable { get; set; }
        public static ConfigEntry<bool> blindEnable { get; set; }
        public static ConfigEntry<bool> rainEnable { get; set; }
        public static ConfigEntry<bool> famineEnable { get; set; }
        public static ConfigEntry<bool> misfortuneEnable { get; set; }
        public static ConfigEntry<bool> patienceEnable { get; set; }
        public static ConfigEntry<bool> lossEnable { get; set; }
        public static ConfigEntry<bool> mimicryEnable { get; set; }
        public static ConfigEntry<bool> hauntingEnable { get; set; }
        public static ConfigEntry<bool> ossificationEnable { get; set; }


        /// <summary>
        /// Bind reads an existing value from the config file when the section and key are already
        /// there, and otherwise writes the default of true. Binding order is unrelated to the order
        /// the properties are declared in.
        /// </summary>
        public static void SetupConfig(ConfigFile cfg)
        {
            // The section names differ, so the repeated key "Enable Changes" names ten separate
            // entries in the file, one under each hex heading.
            blindEnable = cfg.Bind<bool>("Hex of Blindness", "Enable Changes", true, "Enables the changes to this Hex.");
            painEnable = cfg.Bind<bool>("Hex of Pain", "Enable Changes", true, "Enables the changes to this Hex.");
            famineEnable = cfg.Bind<bool>("Hex of Famine", "Enable Changes", true, "Enables the changes to this Hex.");
            rainEnable = cfg.Bind<bool>("Hex of Rain", "Enable Changes", true, "Enables the changes to this Hex.");
            misfortuneEnable = cfg.Bind<bool>("Hex of Misfortune", "Enable Changes", true, "Enables the changes to this Hex.");
            patienceEnable = cfg.Bind<bool>("Hex of Patience", "Enable Changes", true, "Enables the changes to this Hex.");
            lossEnable = cfg.Bind<bool>("Hex of Loss", "Enable Changes", true, "Enables the changes to this Hex.");
            mimicryEnable = cfg.Bind<bool>("Hex of Mimicry", "Enable Changes", true, "Enables the changes to this Hex.");
            hauntingEnable = cfg.Bind<bool>("Hex of Haunting", "Enable Changes", true, "Enables the changes to this Hex.");
            ossificationEnable = cfg.Bind<bool>("Hex of Ossification", "Enable Changes", true, "Enables the changes to this Hex.");
        }
    }
}
