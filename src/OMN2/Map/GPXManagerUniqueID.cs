/*
 * Issues increasing integer ids from one shared counter and gives a fresh id to any id passed as
 * zero.
 */
namespace OMN2.Map
{
    public static class GPXManagerUniqueID
    {
        private static int _id = 1;

        public static int NextId { get { _id++; return _id; } }

        public static int CheckId(int aId)
        {
            if (aId == 0)
            {
                aId = NextId;
            }

            return aId;
        }
    }
}
