/*
 * Keeps a single shared list of discovered devices. Creating it starts the first search, and
 * Refresh clears the list before searching again.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Rennodex.UsrManagement
{
    public class UsrManager : ObservableCollection<Usr>
    {
        private readonly object _sync = new();

        private static UsrManager _instance;
        public static UsrManager Instance => _instance ??= new UsrManager();

        private UsrManager()
        {
            Refresh();
        }

        public void Refresh()
        {
            lock (_sync)
            {
                Clear();
            }

            UsrProcessor.Search(UsrFinded);
        }

        public Usr[] GetSnapshot()
        {
            lock (_sync)
            {
                return this.ToArray();
            }
        }

        private void UsrFinded(Usr usr)
        {
            // Results arrive on UDP receive callbacks, so additions and GetSnapshot share one
            // lock. Collection change events fire on that callback thread.
            lock (_sync)
            {
                Add(usr);
            }
        }
    }
}
