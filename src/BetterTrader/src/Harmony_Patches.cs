/*
 * Hooks the game through Harmony to add a trader talk line, keep the trader's coin total across
 * sessions, and push the host's settings to clients that join. On connect, a client registers the
 * settings handler and sends the mod GUID plus an MD5 checksum, which the host stores per
 * connection. When the host then handles the peer-info step, it compares checksums. On a match it
 * packs the coins, the day counters and the config entries into one package, which the client
 * reads back in the same order. Coins are loaded after Game.Start and saved before shutdown, and
 * both steps run only on the host.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Steamworks;
using UnityEngine;
using static BetterTrader.BetterTrader;

namespace BetterTrader
{
    [HarmonyPatch(typeof(Trader))]
    public class Trader_Patches
    {
        /// <summary>
        /// Shared coin total: the host loads it from PlayerPrefs, and a client overwrites it with
        /// the value read from the host's settings package.
        /// </summary>
        public static int traderCoins;

        private const string betterTraderRandomTalk =
            "Some say there's a Better Trader than me out there.. I beg to differ!";

        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        private static void StartPostfix(Trader __instance)
        {
            // The Contains check keeps the line from being added twice when Start runs again on a
            // trader whose list already holds it.
            if (!__instance.m_randomTalk.Contains(betterTraderRandomTalk))
                __instance.m_randomTalk.Add(betterTraderRandomTalk);
        }

        public static void UpdateTraderCoins(int newTraderCoinAmount)
        {
            traderCoins = newTraderCoinAmount;

            // The label can be null, so only the field is updated then; otherwise the displayed
            // count follows every change made through this method.
            if (TraderCoinsText != null)
                TraderCoinsText.text = traderCoins.ToString();
        }

        public static void SaveCoins()
        {
            // Only the host writes to PlayerPrefs; clients receive their value over the network
            // instead.
            if (ZNet.instance.IsServer())
            {
                PlayerPrefs.SetInt("BetterTrader_TraderCoins", traderCoins);
                Log($"Trader's coins were saved with a value of {traderCoins}");
            }
        }

        public static void LoadCoins()
        {
            if (ZNet.instance.IsServer())
            {
                // Falls back to the configured base amount when nothing was saved yet; the cast
                // requires that config entry to hold an int.
                UpdateTraderCoins(PlayerPrefs.GetInt("BetterTrader_TraderCoins",
                    (int) GeneralConfigurations["TraderBaseCoinAmount"].BoxedValue));
                Log($"Trader's coins were loaded from Player Prefs with a value of {traderCoins}");
            }
        }
    }

    [HarmonyPatch(typeof(ZNet))]
    public class ZNet_Patches
    {
        private static Dictionary<ZRpc, string> clientConnectionInfo = new Dictionary<ZRpc, string>();

        [HarmonyPrefix]
        [HarmonyPatch("OnNewConnection")]
        private static void OnNewConnectionPrefix(ZNet __instance, ZNetPeer peer)
        {
            // Client side: the settings receiver is registered before the mod info is sent, so a
            // reply from the host has a handler waiting.
            if (!__instance.IsDedicated() && !__instance.IsServer())
            {
                ZPackage zPackage = new ZPackage();
                peer.m_rpc.Register<ZPackage>("BetterTrader_UseServerSettings",
                    Game_Patches.RPC_RequestServerConfig);
                string checksum = MD5Utils.GetMD5Checksum();
                zPackage.Write("Welrelin.bepinex.plugins.BetterTrader");
                zPackage.Write(checksum);
                Log("Writing " + checksum + " to zPackage");
                peer.m_rpc.Invoke("BetterTrader_SendClientModInfo", zPackage);
            }
            else
            {
                // Host side: only the handler that records each client's GUID and checksum is
                // registered here.
                peer.m_rpc.Register<ZPackage>("BetterTrader_SendClientModInfo", RPC_SendModInfo);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch("RPC_PeerInfo")]
        private static void RPC_PeerInfoPrefix(ZNet __instance, ZRpc rpc)
        {
            if (__instance.IsDedicated() || __instance.IsServer())
            {
                ZPackage zPackage = new ZPackage();
                string endPoint = rpc.GetSocket().GetEndPointString();
                // A connection that never sent its mod info gets a placeholder text, which then
                // goes into the comparison below.
                string clientChecksum = clientConnectionInfo.TryGetValue(rpc, out string clientModVersion) ? clientModVersion : "Missing file!";

                string checksum = MD5Utils.GetMD5Checksum();
                //Check if the player has this mod and that the MODS ARE THE SAME VERSION! This is to avoid updates between different versions of BetterTrader!
                if (clientChecksum != checksum)
                {
                    rpc.Invoke("Error", 3);
                    ZLog.Log("[Better Trader] Peer " + endPoint + " has incompatible version, mine: " + clientChecksum +
                          " remote " + checksum);
                } 
                else
                {
                    Log("Version check succeeded! Player[" + clientChecksum + "] Remote [" + checksum + "]");
                    // The package is filled only after the versions match, so a mismatched client
                    // gets the error call and no settings.
                    PackageConfig(zPackage);
                    Log(
                        $"Sending config to [{rpc.GetSocket().GetHostName()}] which has a size of {zPackage.Size()}!");
                    rpc.Invoke("BetterTrader_UseServerSettings", zPackage);
                }
            }
        }

        private static void RPC_SendModInfo(ZRpc rpc, ZPackage zPackage)
        {
            string guid = zPackage.ReadString();
            string clientVersion = zPackage.ReadString();
            Log("Received mod info from " + rpc.GetSocket().GetHostName() + "! Their GUID is " + guid +
                  " and their Version is " + clientVersion + "!");
            // Info carrying another GUID is ignored, leaving that connection unrecorded.
            if (guid == "Welrelin.bepinex.plugins.BetterTrader")
                clientConnectionInfo[rpc] = clientVersion;
        }

        /// <summary>
        /// The layout must match RPC_RequestServerConfig field for field: coins, two day counters
        /// and a bool, then records of tag, key or keys, type name and value.
        /// </summary>
        public static void PackageConfig(ZPackage zPackage)
        {
            zPackage.Write(Trader_Patches.traderCoins);
            zPackage.Write(daysSinceLastTraderPriceFluctuation);
            zPackage.Write(daysSinceLastTraderCoinsRefresh);
            zPackage.Write(shouldFluctuateTraderPrices);
            foreach (KeyValuePair<string, ConfigEntryBase> general in GeneralConfigurations)
            {
                //Don't send server whether player is a server
                if (general.Key == "IsServer")
                    continue;
                
                zPackage.Write("General");
                zPackage.Write(general.Key);
                zPackage.Write(general.Value.SettingType.ToString());
                // For types other than bool, int and float, the record header is written with no
                // value, and the reader's switch reads none either, so positions stay aligned.
                switch (general.Value.SettingType.ToString())
                {
                    case "System.Boolean":
                        zPackage.Write((bool) general.Value.BoxedValue);
                        break;
                    case "System.Int32":
                        zPackage.Write((int) general.Value.BoxedValue);
                        break;
                    case "System.Single":
                        zPackage.Write((float) general.Value.BoxedValue);
                        break;
                }
            }

            // Trade item records carry two keys, the item name and then the entry name inside that
            // item.
            foreach (KeyValuePair<string, TraderItem> tradeItem in TradeItemsConfig)
            {
                foreach (KeyValuePair<string, ConfigEntryBase> itemConfigEntry in tradeItem.Value.configEntries)
                {
                    zPackage.Write("TradeItem");
                    zPackage.Write(tradeItem.Key);
                    zPackage.Write(itemConfigEntry.Key);
                    zPackage.Write(itemConfigEntry.Value.SettingType.ToString());
                    switch (itemConfigEntry.Value.SettingType.ToString())
                    {
                        case "System.Boolean":
                            zPackage.Write((bool) itemConfigEntry.Value.BoxedValue);
                            break;
                        case "System.Int32":
                            zPackage.Write((int) itemConfigEntry.Value.BoxedValue);
                            break;
                        case "System.Single":
                            zPackage.Write((float) itemConfigEntry.Value.BoxedValue);
                            break;
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(Game))]
    public class Game_Patches
    {
        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        private static void StartPostfix()
        {
            // Each ObjectDB item that is not yet in TradeItemsConfig gets a new TraderItem. A
            // package entry whose item is missing here would fail the lookup when the settings are
            // read.
            foreach (GameObject item in ObjectDB.instance.m_items)
                if (!TradeItemsConfig.ContainsKey(item.name))
                    TradeItemsConfig[item.name] = new TraderItem(item.name);
            // Runs after the item configs are filled; the load itself does nothing on clients.
            Trader_Patches.LoadCoins();
        }

        [HarmonyPrefix]
        [HarmonyPatch("Shutdown")]
        private static void ShutdownPrefix()
        {
            // As a prefix, this saves the coins before the game's own shutdown runs.
            Trader_Patches.SaveCoins();
        }

        public static void RPC_RequestServerConfig(ZRpc rpc, ZPackage zPackage)
        {
            Log($"Received config from [{rpc.GetSocket().GetHostName()}] which has a size of {zPackage.Size()}!");
            // Reads the four header values in the order PackageConfig wrote them, before any
            // records.
            Trader_Patches.UpdateTraderCoins(zPackage.ReadInt());
            daysSinceLastTraderPriceFluctuation = zPackage.ReadInt();
            daysSinceLastTraderCoinsRefresh = zPackage.ReadInt();
            shouldFluctuateTraderPrices = zPackage.ReadBool();
            // Reads records until the read position reaches the package size. A key the client
            // lacks throws KeyNotFoundException from the dictionary lookup.
            while (zPackage.GetPos() < zPackage.Size())
            {
                // The tag is read first, and only then the keys. A "General" record has one key
                // and any other tag has two, which matches the writer.
                ConfigEntryBase configEntry = zPackage.ReadString() == "General"
                    ? GeneralConfigurations[zPackage.ReadString()]
                    : TradeItemsConfig[zPackage.ReadString()].configEntries[zPackage.ReadString()];
                // Assigning BoxedValue changes the local config entry in memory, so the host's
                // values replace the client's for this session.
                switch (zPackage.ReadString())
                {
                    case "System.Boolean":
                        configEntry.BoxedValue = zPackage.ReadBool();
                        break;
                    case "System.Int32":
                        configEntry.BoxedValue = zPackage.ReadInt();
                        break;
                    case "System.Single":
                        configEntry.BoxedValue = zPackage.ReadSingle();
                        break;
                }
            }
        }
    }

    [HarmonyPatch(typeof(ZRoutedRpc))]
    public class ZRoutedRpc_Patches
    {
        /// <summary>
        /// Harmony fills this method with a copy of the original GetServerPeerID, so calling it
        /// with a ZRoutedRpc as instance runs the game's own logic.
        /// </summary>
        [HarmonyReversePatch]
        [HarmonyPatch("GetServerPeerID")]
        public static long GetServerPeerIDReversePatch(object instance)
        {
            return 0;
        }
    }
}
