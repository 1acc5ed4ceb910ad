/*
 * Connection outcomes: None, then the reasons a connection attempt can fail.
 */
namespace Rennodex.Panel3.Communication
{
    public enum ConnectionError
    {
        None,
        ProfileNotFound,
        AlreadyInUse,
        Unauthorized,
        InvalidToken,
        LocalServerNotDetected,
    }
}
