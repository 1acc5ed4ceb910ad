/*
 * Connection results: None, in use by another user, or unauthorized.
 */
namespace Rennodex.Panel3.Model.Connection
{
    public enum ConnectionError
    {
        None,
        UsedByAnotherUser,
        Unauthorized,
    }
}
