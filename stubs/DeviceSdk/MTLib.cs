// Stand-in for the card-reader SDK's MTLib namespace, written only from the project's callers: not the maker's code.
// The project only imports the namespace (DeviceManager.cs, BusinessLogicManager.cs) and uses nothing in it, so it
// declares no public name (which keeps it clear of the names those files use unqualified). Encryption is not simulated.
namespace MTLib
{
    internal static class MTLibStandIn
    {
    }
}
