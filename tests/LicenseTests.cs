/*
 * Checks that constructing stereoToolsMain sets cor to true. It also checks that WriteLicense
 * stores a single line in S3DLIC.txt that holds neither the licence text nor its plain Base64, yet
 * still decodes as Base64.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;

using Xunit;

using stereoToolset;

namespace stereoToolset.Tests
{
    public class LicenseTests
    {
        // Mono keys the store by the calling assembly, so the test reads the one that stereoToolsMain holds.
        static string[] StoredLines(stereoToolsMain tools)
        {
            // Reads the private isoStore field by reflection, so renaming that field breaks this
            // test.
            IsolatedStorageFile store = (IsolatedStorageFile)typeof(stereoToolsMain)
                .GetField("isoStore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tools);
            using (StreamReader reader = new StreamReader(store.OpenFile("S3DLIC.txt", FileMode.Open, FileAccess.Read)))
                return reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void ConstructorChecksTheLicenceAndWriteLicenseStoresItEncrypted()
        {
            stereoToolsMain tools = new stereoToolsMain();
            Assert.True(tools.cor);

            const string licence = "licence for this test";
            Assert.True(tools.WriteLicense(licence));
            string[] first = StoredLines(tools);
            Assert.Single(first);
            Assert.DoesNotContain(licence, first[0]);
            // Rejecting plain Base64 while requiring valid Base64 shows the bytes are transformed
            // before encoding.
            Assert.NotEqual(Convert.ToBase64String(Encoding.ASCII.GetBytes(licence)), first[0]);
            Assert.NotEmpty(Convert.FromBase64String(first[0]));

            tools.WriteLicense("another licence");
            string[] second = StoredLines(tools);
            // Still one line after a second write, and a different one, so the file is replaced
            // rather than appended to.
            Assert.Single(second);
            Assert.NotEqual(first[0], second[0]);
        }
    }
}
