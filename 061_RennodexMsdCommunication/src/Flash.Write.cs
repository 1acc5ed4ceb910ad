using Rennodex.Logger;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.Communication
{
    public partial class Flash
    {
    }
}
