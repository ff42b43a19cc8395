/*
 * Holds four string properties, two named for files and two for tiles, plus an integer
 * MaxProcessed.
 */
namespace OMN3Core.Services
{
    public class Urls
    {
        public string Files1 { get; set; }
        public string Files2 { get; set; }
        public string Tiles1 { get; set; }
        public string Tiles2 { get; set; }
        public int MaxProcessed { get; set; }
    }
}
