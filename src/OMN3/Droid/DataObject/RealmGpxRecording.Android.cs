/*
 * Realm-stored GPX recording record, keyed by the integer Id, with a database id string and a
 * creation time. Preserve keeps its members from being stripped at link time.
 */
using System;

using Realms;

namespace OMN3.Droid.DataObject
{
    [Preserve(AllMembers = true)]
    public class RealmGpxRecording : RealmObject
    {
        [PrimaryKey]
        [Preserve]
        public int Id { get; set; }

        [Preserve]
        public string DatabaseId { get; set; }

        [Preserve]
        public DateTimeOffset Created { get; set; }


        /// <summary>
        /// Realm needs a public parameterless constructor to build objects read from the database.
        /// </summary>
        [Preserve]
        public RealmGpxRecording()
        {
        }
    }
}
