/*
 * The handler type for single calls and for the client's Response event.
 */
namespace TORBEVIA.Client
{
    public delegate void ResponseEventHandler(object sender, ResponseEventArgs e);
}
