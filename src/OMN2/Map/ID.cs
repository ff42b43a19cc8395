namespace OMN2.Map
{
    /// <summary>
    /// Identity of a GPX tree item; a new one takes the next process-wide id. Two IDs are equal
    /// when their numbers are.
    /// </summary>
    public class ID
    {
        public int Id { get; set; }

        public ID() : this(GPXManagerUniqueID.NextId)
        {
        }

        public ID(int aId)
        {
            Id = aId;
        }

        public override bool Equals(object obj) => obj is ID other && other.Id == Id;

        public override int GetHashCode() => Id;

        public static bool operator ==(ID a, ID b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));

        public static bool operator !=(ID a, ID b) => !(a == b);

        public override string ToString() => Id.ToString();
    }
}
