/*
 * Wraps a single error message string in a settable property.
 */
namespace OMN3Core.Models
{
    public class CustomError
    {
        public CustomError(string error)
        {
            Error = error;
        }

        public string Error { get; set; }
    }
}
