/*
 * Plain data holder that pairs a command id with its name.
 */
namespace Rennodex.Panel.Common.Services
{
    public class QueueOperationCommand
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
