/*
 * Marks which side of a trade an item element belongs to: the trader or the player.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static BetterTrader.BetterTrader;
using Logger = BepInEx.Logging.Logger;

namespace BetterTrader
{
    public enum ItemElementTypes
    {
        Trader,
        Player
    }
}
