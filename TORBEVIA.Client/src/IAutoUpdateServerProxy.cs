/*
 * A server contract: its URL, the latest version per app id, and copies made per app name.
 */
namespace TORBEVIA.Client
{
    public interface IAutoUpdateServerProxy
    {
        string ServerUrl { get; }

        string GetLatestVersion(string appId);

        IAutoUpdateServerProxy Clone(string appName);
    }
}
