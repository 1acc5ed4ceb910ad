namespace Rennodex.Panel3.Controllers
{
    /// <summary>
    /// A local profile as the emergency route lists it: its name, id and owner.
    /// </summary>
    public record ProfileSign(string Name, string Id, string UserId);
}
