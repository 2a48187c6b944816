/*
 * Checks the VelteDor alert file readers and the reference-path helper against small XML files
 * written to fresh temporary folders. The alert tests point the registry at those files and call
 * TestSupport.AlertFiles.Reset before and after, so cached definitions and strings are reread and
 * no later test keeps the temporary ones. The assembly attribute here turns off parallel runs for
 * the whole test assembly, which the shared registry, environment and fixture changes across these
 * classes rely on.
 */
using System.IO;
using VelteDor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sentinel.Tests
{
    public class VelteDorTests
    {
        private static string TempDir()
        {
            // A random file name gives each call its own folder under sentinel-tests.
            string dir = Path.Combine(Path.GetTempPath(), "sentinel-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void AlertDefinitionsAreReadFromTheRegistryPath()
        {
            string file = Path.Combine(TempDir(), "AlertDefinitions.xml");
            File.WriteAllText(file, "<AlertDefinitionList><AlertDefinitions><AlertDefinition><AlertID>WDDriveFailedAlert</AlertID>" +
                "<Severity>Error</Severity><SendEmail>RequiredPending</SendEmail></AlertDefinition></AlertDefinitions></AlertDefinitionList>");
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertDefinitionFilePath", file);
            TestSupport.AlertFiles.Reset();
            try
            {
                // GetInstance loads the file the registry names, and the Severity and SendEmail
                // texts must map to their enum values. An unknown ID gives null, and MakeFromFile
                // on a missing file also gives null.
                AlertDefinition def = AlertDefinitionList.GetInstance().GetDefinition("WDDriveFailedAlert");

                Assert.Equal(AlertCimElement.AlertSeverityType.Error, def.Severity);
                Assert.Equal(AlertCimElement.AlertEmailNotificationType.RequiredPending, def.SendEmail);
                Assert.Null(AlertDefinitionList.GetInstance().GetDefinition("NoSuchAlert"));
                Assert.Null(AlertDefinitionList.MakeFromFile(file + ".missing"));
            }
            finally
            {
                TestSupport.AlertFiles.Reset();
            }
        }

        [Fact]
        public void AlertStringFileTakesTheCultureNamedFileFirst()
        {
            string dir = TempDir();
            string plain = Path.Combine(dir, "AlertStrings.xml");
            string localized = Path.Combine(dir, "AlertStrings.en-US.xml");
            File.WriteAllText(plain, "<AlertStringList><AlertStrings><AlertString><AlertID>A</AlertID><Title>plain</Title></AlertString></AlertStrings></AlertStringList>");

            // With only the plain file, the plain path comes back; once the en-US file exists it
            // is chosen instead. A path with neither file gives null.
            Assert.Equal(plain, AlertStringList.GetLocalizedFilePath(plain));
            File.WriteAllText(localized, "<AlertStringList><AlertStrings><AlertString><AlertID>A</AlertID><Title>local</Title></AlertString></AlertStrings></AlertStringList>");
            Assert.Equal(localized, AlertStringList.GetLocalizedFilePath(plain));
            Assert.Null(AlertStringList.GetLocalizedFilePath(Path.Combine(dir, "missing.xml")));

            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertStringFilePath", plain);
            TestSupport.AlertFiles.Reset();
            try
            {
                // GetCaption reads the Title from the localized file, and an ID missing from it
                // gives an empty string, not null.
                Assert.Equal("local", AlertStringList.GetCaption("A"));
                Assert.Equal(string.Empty, AlertStringList.GetCaption("B"));
            }
            finally
            {
                TestSupport.AlertFiles.Reset();
            }
        }

        [Fact]
        public void ExtractIdTakesTheKeyOfAReferencePath()
        {
            // ExtractId returns the value after the key without its quotes. A braced value stays
            // whole, an unquoted remainder keeps the following ,Offset part, and a \\?\ prefix is
            // dropped. Input with no dot before the key comes back unchanged.
            Assert.Equal("{pd-1}", Base.ExtractId("\\\\HOST\\root\\WD_Technologies:NORVENOR_PhysicalDisk.ObjectId=\"{pd-1}\"", "ObjectId"));
            Assert.Equal("D1,Offset=1048576", Base.ExtractId("NORVENOR_Partition.DiskId=\"D1\",Offset=1048576", "DiskId"));
            Assert.Equal("disk1", Base.ExtractId("X.DeviceID=\"\\\\?\\disk1\"", "DeviceID"));
            Assert.Equal("DeviceID=abc", Base.ExtractId("DeviceID=abc", "DeviceID"));
        }
    }
}
