/*
 * A parameterless delegate that returns an IAutoUpdateServerProxy.
 */
namespace TORBEVIA.Client
{
    public delegate IAutoUpdateServerProxy AutoUpdateServerProxyFactory();
}
