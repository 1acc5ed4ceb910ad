/*
 * Holds four string properties that describe an interval: a type, an IP, a start and an end.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel3.Controllers;

[Proxy]
public class PlayerIntervalInfo
{
    public string Type { get; set; }
    
    public string Ip  { get; set; }
    
    public string Start { get; set; }
    
    public string End { get; set; }
}
