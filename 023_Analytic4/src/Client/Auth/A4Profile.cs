/*
 * Holds a user's first name and surname as two settable strings.
 */
namespace Analytic4.Client.Auth
{
    public class A4Profile
    {
        public string firstName { get; set; }
        public string surName { get; set; }
    }
}
