/*
 * Serializable product entry with a name, URL and version string; VersionEx parses the string on
 * each read and throws if it is missing or malformed.
 */
using System;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Updater.Models
{
    [DataContract]
    public class ProductItem
    {
        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Version { get; set; }

        public Version VersionEx
        {
            get
            {
                return new Version(Version);
            }
        }
    }
}
