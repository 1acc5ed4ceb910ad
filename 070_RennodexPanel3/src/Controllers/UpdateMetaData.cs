/*
 * Plain data holder with one settable os string property.
 */
namespace Rennodex.Panel3.Controllers
{
    public class UpdateMetaData
    {
        public string os { get; set; }
    }
}
