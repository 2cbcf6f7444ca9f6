// Stand-in for Steamworks.NET: Better Trader only names its namespace.
namespace Steamworks
{
    public class SteamAPI { }
}
