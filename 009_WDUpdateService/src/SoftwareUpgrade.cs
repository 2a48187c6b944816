using System;
using System.IO;
using System.Xml.Serialization;
using WDSoftwareServicesLib;

namespace WDUpdateService
{
    /// <summary>
    /// The update server's answer to ?devtype=&amp;devfw=&amp;devlang=. When an upgrade exists it
    /// holds a ProdInfo with the new version and the URL of its zip image:
    /// &lt;SoftwareUpgrade&gt;&lt;ProdInfo&gt;&lt;DevType/&gt;&lt;Version/&gt;&lt;Image/&gt;&lt;ReleaseNotes/&gt;&lt;/ProdInfo&gt;&lt;/SoftwareUpgrade&gt;;
    /// without one there is no ProdInfo.
    /// </summary>
    [XmlRoot("SoftwareUpgrade")]
    public class SoftwareUpgrade
    {
        public class ProdInfoEntry
        {
            public string DevType { get; set; }
            public string Version { get; set; }
            public string Image { get; set; }
            public string ReleaseNotes { get; set; }
        }

        public ProdInfoEntry ProdInfo { get; set; }

        /// <summary>
        /// Null when the text is not a SoftwareUpgrade document.
        /// </summary>
        public static SoftwareUpgrade MakeFromString(string xml)
        {
            try
            {
                using (StringReader reader = new StringReader(xml))
                {
                    return (SoftwareUpgrade)new XmlSerializer(typeof(SoftwareUpgrade)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("SoftwareUpgrade.MakeFromString: {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The image URL, or null when no upgrade is offered.
        /// </summary>
        public string GetImage()
        {
            return ProdInfo == null ? null : ProdInfo.Image;
        }
    }
}
