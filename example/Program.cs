// The host's part, as Valheim with BepInEx would play it.
using System;
using UnityEngine;

// Adding the plugin runs its Awake through the stub, which binds the general settings and applies
// the Harmony patches before any game object below exists.
new GameObject("BepInEx_Manager").AddComponent<BetterTrader.BetterTrader>();
ObjectDB.instance = new ObjectDB();
foreach (string itemName in args)
    ObjectDB.instance.m_items.Add(new GameObject(itemName));
ZNet client = new ZNet(false);
// ZNet.instance keeps the last ZNet constructed, so from here on the patches see the server.
ZNet server = new ZNet(true);
Game game = new Game();
game.Start();
Trader trader = new Trader();
trader.Start();
foreach (string talk in trader.m_randomTalk)
    Console.WriteLine("Trader: " + talk);
Connect("client with the mod", client);
Connect("client without the mod", null);
game.Shutdown();

void Connect(string hostName, ZNet clientNet)
{
    ZRpc toClient = new ZRpc(hostName);
    ZRpc toServer = new ZRpc("server", toClient);
    server.OnNewConnection(new ZNetPeer { m_rpc = toClient });
    // With a null net the client side handles nothing, so only the server reacts to this
    // connection.
    clientNet?.OnNewConnection(new ZNetPeer { m_rpc = toServer });
    server.RPC_PeerInfo(toClient);
}
