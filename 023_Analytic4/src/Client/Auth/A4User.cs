/*
 * Property holders: A4User carries an id, a role, a permission list and a profile string, and
 * LoginObj pairs a login with a password.
 */
namespace Analytic4.Client.Auth
{
    public class A4User
    {
        public string userId { get; set; }
        public string roleId { get; set; }
        public string[] permissions { get; set; }
        public string profile { get; set; }
    }

    internal class LoginObj
    {
        public LoginObj(string login, string password)
        {
            this.login = login;
            this.password = password;    
        }
        public string login { get; set; }
        public string password { get; set; }
    }
}
