/*
 * Checks the patched behaviour against the stubs. A static constructor loads the plugin once,
 * binding settings and applying patches, and registers a single item, Wood. Connect joins a server
 * end and a client end in memory and returns the code the client end received through "Error", or
 * 0. The tests share static state, including ZNet.instance, the settings, TraderCoinsText and the
 * in-memory PlayerPrefs. Each test therefore first constructs the ZNet whose role it needs.
 */
using BepInEx.Configuration;
using BetterTrader;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BetterTrader.BetterTrader;

public class BetterTraderTests
{
    static BetterTraderTests()
    {
        new GameObject("BepInEx_Manager").AddComponent<BetterTrader.BetterTrader>();
        ObjectDB.instance = new ObjectDB();
        ObjectDB.instance.m_items.Add(new GameObject("Wood"));
    }

    private static int Connect(bool clientHasTheMod)
    {
        ZNet client = new ZNet(false);
        ZNet server = new ZNet(true);
        ZRpc toClient = new ZRpc("client");
        ZRpc toServer = new ZRpc("server", toClient);
        int error = 0;
        // The handler sits on the client's end, so it runs only when "Error" is invoked on
        // toClient. Without such a call, error stays 0.
        toServer.Register<int>("Error", (rpc, code) => error = code);
        TraderCoinsText = new Text();
        server.OnNewConnection(new ZNetPeer { m_rpc = toClient });
        if (clientHasTheMod)
            client.OnNewConnection(new ZNetPeer { m_rpc = toServer });
        // The server is the last ZNet made, so ZNet.instance reports a server while peer info is
        // handled.
        server.RPC_PeerInfo(toClient);
        return error;
    }

    [Fact]
    public void TraderTalkGainsTheBetterTraderLineOnce()
    {
        Trader trader = new Trader();
        trader.Start();
        trader.Start();
        Assert.Single(trader.m_randomTalk, talk => talk.Contains("Better Trader"));
    }

    [Fact]
    public void ServerSendsTheSettingsOnlyToAClientWithTheMod()
    {
        Trader_Patches.traderCoins = 7;
        // Without the mod the client gets code 3 and its coin text stays unset. With the mod there
        // is no error, and the server's 7 coins arrive as "7".
        Assert.Equal(3, Connect(false));
        Assert.Null(TraderCoinsText.text);
        Assert.Equal(0, Connect(true));
        Assert.Equal("7", TraderCoinsText.text);
    }

    [Fact]
    public void ServerSettingsReplaceTheClientsAllButIsServer()
    {
        new ZNet(false);
        // The patched Game.Start is expected to have built TradeItemsConfig from ObjectDB, so the
        // Wood entry exists below.
        new Game().Start();
        ConfigEntryBase price = TradeItemsConfig["Wood"].configEntries["Price"];
        ConfigEntryBase baseCoins = GeneralConfigurations["TraderBaseCoinAmount"];
        price.BoxedValue = baseCoins.BoxedValue = 50;
        ZPackage zPackage = new ZPackage();
        ZNet_Patches.PackageConfig(zPackage);
        // Both values are packaged as 50, then set locally to 1 with IsServer true. Applying the
        // package restores 50 and 50 while IsServer stays true.
        price.BoxedValue = baseCoins.BoxedValue = 1;
        GeneralConfigurations["IsServer"].BoxedValue = true;
        zPackage.SetPos(0);
        Game_Patches.RPC_RequestServerConfig(new ZRpc("server"), zPackage);
        Assert.Equal((50, 50, true), (price.BoxedValue, baseCoins.BoxedValue, GeneralConfigurations["IsServer"].BoxedValue));
    }

    [Fact]
    public void ServerLoadsCoinsAtStartAndSavesThemAtShutdownButClientDoesNot()
    {
        new ZNet(true);
        TraderCoinsText = new Text();
        Game game = new Game();
        game.Start();
        Assert.Equal(GeneralConfigurations["TraderBaseCoinAmount"].BoxedValue.ToString(), TraderCoinsText.text);
        // Saved as 42 at shutdown as server. As a client, 13 is not saved. Restarting as server
        // loads 42, not 13 or the base amount.
        Trader_Patches.UpdateTraderCoins(42);
        game.Shutdown();
        new ZNet(false);
        Trader_Patches.UpdateTraderCoins(13);
        game.Shutdown();
        new ZNet(true);
        game.Start();
        Assert.Equal("42", TraderCoinsText.text);
    }

    [Fact]
    public void GetServerPeerIDReversePatchReturnsTheServerPeerId()
    {
        // The reverse patch reaches the private GetServerPeerID and so returns the field's value,
        // 42.
        Assert.Equal(42, ZRoutedRpc_Patches.GetServerPeerIDReversePatch(new ZRoutedRpc { m_serverPeerID = 42 }));
    }
}
