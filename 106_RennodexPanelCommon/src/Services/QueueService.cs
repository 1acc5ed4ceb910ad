/*
 * Declares QueueService as an empty class with no fields, properties or methods.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace Rennodex.Panel.Common.Services
{
    public class QueueService
    {
    }
}
