using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ValdeVo.Sample.Tests
{
    public class ConvertTests
    {
        static string Profile(string dir)
        {
            // These are 128 zero bytes with "RGB " at offset 16. That is long enough for the
            // 20-byte test and is read as colour space RGB, so the profile stream gets /N 3.
            var icc = new byte[128];
            System.Text.Encoding.ASCII.GetBytes("RGB ").CopyTo(icc, 16);
            string path = Path.Combine(dir, "sRGB.icc");
            File.WriteAllBytes(path, icc);
            return path;
        }

        [Theory]
        [InlineData("1b")]
        [InlineData("3b")]
        public void ConvertWritesAPdfThatPassesTheCheck(string level)
        {
            string dir = Helpers.NewFolder(), outDir = Helpers.NewFolder();
            string file = Helpers.MakePdf(Path.Combine(dir, "plain.pdf"), "1.7");

            string log = Helpers.Process(file, outDir, "-o", "-l" + level, "-i" + Profile(dir));

            Assert.Matches("Fixup \"Write PDF/A identification for PDF/A-" + level + "\"\\s+Status: Success", log);
            Assert.Matches("Fixup \"Embed output intent\"\\s+Status: Success", log);
            // Only part 1 has a version limit below 1.7, so only the 1b conversion mends the
            // header.
            Assert.Equal(level == "1b", log.Contains("Fixup \"Set PDF version to 1.4\""));
            string converted = Path.Combine(outDir, "plain.pdf");
            Assert.Contains("Saving PDF file: " + converted, log);
            Assert.DoesNotContain("PTB_EError", log);
            Assert.DoesNotContain("Hit with", Helpers.Process(converted, Helpers.NewFolder(), "-l" + level));
        }

        [Theory]
        [InlineData(false, "Embed output intent", "no output intent profile was given")]
        [InlineData(true, "Write PDF/A identification for PDF/A-2b", "the document catalog or trailer is not plain text")]
        public void ConvertThatCannotBeDoneWritesNothing(bool hiddenCatalog, string fixup, string reason)
        {
            string dir = Helpers.NewFolder(), outDir = Helpers.NewFolder();
            string file = Path.Combine(dir, "plain.pdf");
            if (hiddenCatalog)
            {
                // The trailer names object 8 as the catalog, but the file holds no object 8. No
                // catalog is found, so neither identification nor output intent can be written.
                File.WriteAllText(file, "%PDF-1.7\ntrailer\n<< /Size 9 /Root 8 0 R >>\nstartxref\n0\n%%EOF\n");
            }
            else
            {
                Helpers.MakePdf(file, "1.7");
            }

            // In the case without a profile, -l2b is passed again in place of -i, so no profile is
            // given and the output intent fixup fails.
            string log = Helpers.Process(file, outDir, "-o", "-l2b", hiddenCatalog ? "-i" + Profile(dir) : "-l2b");

            Assert.Matches("Fixup \"" + fixup + "\"\\s+Status: Failure\\s+Reason: " + reason, log);
            Assert.Matches(@"PTB_EError: 0x0*104 \( the conversion failed", log);
            // Any failed fixup ends the conversion before the save callback, so nothing is
            // written.
            Assert.False(File.Exists(Path.Combine(outDir, "plain.pdf")));
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void ConvertKeepsTheOldXmpUnlessRemoved(bool remove, int formats)
        {
            string dir = Helpers.NewFolder(), outDir = Helpers.NewFolder();
            string xmp = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
                + "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:format>application/pdf</dc:format></rdf:Description>"
                + "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\" pdfaid:part=\"1\" pdfaid:conformance=\"B\"/>"
                + "</rdf:RDF></x:xmpmeta>";
            // The old XMP's pdfaid says part 1, so a 2b conversion still writes new
            // identification. Its stream copies the dc description unless -d is given.
            string file = Helpers.MakePdf(Path.Combine(dir, "meta.pdf"), "1.7", "/Metadata 4 0 R ",
                "<< /Type /Metadata /Subtype /XML /Length " + xmp.Length + " >>\nstream\n" + xmp + "\nendstream");

            string profile = "-i" + Profile(dir);
            Helpers.Process(file, outDir, remove ? new[] { "-o", "-l2b", profile, "-d" } : new[] { "-o", "-l2b", profile });

            string converted = File.ReadAllText(Path.Combine(outDir, "meta.pdf"));
            // The input is kept whole with the update appended, so the old stream's dc:format
            // stays; the copy in the new packet makes two.
            Assert.Equal(formats, Regex.Matches(converted, "<dc:format>").Count);
            // The new packet writes part as an element and skips the old pdfaid description, so
            // the attribute form occurs only in the original stream.
            Assert.Single(Regex.Matches(converted, "pdfaid:part=\"1\""));
            // Identification runs before output intent, so the metadata stream is the first new
            // object and takes its number from the trailer's /Size.
            Assert.Contains("/Metadata 5 0 R", converted);
        }
    }
}
