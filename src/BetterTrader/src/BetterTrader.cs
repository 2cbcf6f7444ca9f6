/*
 * Loads as a BepInEx plugin: Awake binds two general settings, keeps the config file in a static,
 * and applies every Harmony patch in this assembly. The other statics hold state shared with the
 * patches. TraderItem binds its per-item settings against that same static file, so Awake must
 * have run first or configFile is still null. MD5Utils hashes the plugin's own assembly file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine.UI;

namespace BetterTrader
{
    [BepInPlugin("Welrelin.bepinex.plugins.BetterTrader", "Better Trader", "1.0.0")]
    public class BetterTrader : BaseUnityPlugin
    {
        public static ConfigFile configFile;
        public static Dictionary<string, ConfigEntryBase> GeneralConfigurations = new Dictionary<string, ConfigEntryBase>();
        public static Dictionary<string, TraderItem> TradeItemsConfig = new Dictionary<string, TraderItem>();
        public static int daysSinceLastTraderPriceFluctuation;
        public static int daysSinceLastTraderCoinsRefresh;
        public static bool shouldFluctuateTraderPrices;
        public static Text TraderCoinsText;

        private void Awake()
        {
            configFile = Config;
            GeneralConfigurations["TraderBaseCoinAmount"] = Config.Bind("General", "TraderBaseCoinAmount", 1000);
            GeneralConfigurations["IsServer"] = Config.Bind("General", "IsServer", false);
            // Patching comes after the binds, so any patched method called later finds both
            // general settings present.
            new Harmony("Welrelin.bepinex.plugins.BetterTrader").PatchAll(Assembly.GetExecutingAssembly());
        }

        public static void Log(string message)
        {
            ZLog.Log("[Better Trader] " + message);
        }
    }

    public class TraderItem
    {
        public Dictionary<string, ConfigEntryBase> configEntries = new Dictionary<string, ConfigEntryBase>();

        public TraderItem(string itemName)
        {
            // Each item gets a config section named after the item. Selling is off and the price
            // is 100 unless the file says otherwise.
            configEntries["Sellable"] = BetterTrader.configFile.Bind(itemName, "Sellable", false);
            configEntries["Price"] = BetterTrader.configFile.Bind(itemName, "Price", 100);
        }
    }

    public static class MD5Utils
    {
        public static string GetMD5Checksum()
        {
            // Reads the whole assembly file from disk on every call. The 16-byte MD5 digest
            // becomes 32 uppercase hex characters.
            return Convert.ToHexString(MD5.HashData(File.ReadAllBytes(typeof(MD5Utils).Assembly.Location)));
        }
    }
}
