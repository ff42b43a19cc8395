/*
 * Records a session's start, finish, platform and GUID, and turns it into zlib-compressed XML
 * bytes and back.
 */
using OMN2Core.Utils.Zlib;
using OMN3.Util;
using OMN3Core.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace OMN3Core.DataObject
{
    public class SessionObject
    {
        public SessionObject()
        {
            this.Started = DateTime.UtcNow;
            this.SessionObjectPlatform = SessionObjectPlatform.NotSet;
        }

        public DateTime Started { get; set; }
        public DateTime Finished { get; set; }
        public string GUID { get; set; }
        public SessionObjectPlatform SessionObjectPlatform { get; set; }


        /// <summary>
        /// Returns a new deserialized object; the instance it is called on is not changed.
        /// </summary>
        public SessionObject Load(byte[] aBytes)
        {
            //Unzip
            String xml = ZlibBytes.Unzip(aBytes);
            return SerializationHelper.XmlDeserialize<SessionObject>(xml);

        }


        /// <summary>
        /// Stamps the GUID and finish time before serializing, so the saved bytes carry the moment
        /// of saving.
        /// </summary>
        public byte[] Save()
        {
            this.GUID = StaticSettings.GUID;
            Finished = DateTime.UtcNow;
            string xml = SerializationHelper.XmlSerialize(this);
            return ZlibBytes.Zip(xml);



        }

 



    }

 
}
