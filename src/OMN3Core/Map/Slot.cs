/*
 * Holds two long sizes and a Download flag, with no validation.
 */
namespace OMN3Core.Map
{
    public class Slot
    {
        public long Size { get; set; }
        public long SizeOnDisk { get; set; }
        public bool Download { get; set; }
    }
}
