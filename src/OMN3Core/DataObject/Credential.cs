/*
 * Holds an email and password pair; the parameterless constructor leaves both null until the
 * properties are set.
 */
namespace OMN3Core.DataObject
{
    public class Credential
    {
        public Credential()
        {

        }

        public Credential(string email, string password)
        {
            this.Email = email;
            this.Password = password;
        }

    
        public string Email { get; set; }
        public string Password { get; set; }

    }
}
