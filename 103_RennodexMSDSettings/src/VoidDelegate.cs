/*
 * Declares a callback that takes only the sender and returns nothing.
 */
namespace Rennodex.MSD.Settings {
    public delegate void VoidDelegate(object sender);
}
