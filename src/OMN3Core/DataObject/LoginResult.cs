/*
 * Token string from a login together with the user's numeric id.
 */
namespace OMN3Core.DataObject
{
    public class LoginResult
    {
        public string Token { get; set; }
        public int UserId { get; set; }
    }

 
 
}
