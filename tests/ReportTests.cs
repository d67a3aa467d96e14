/*
 * Checks the XML, HTML and MHT reports that doProcessFile writes for a minimal PDF carrying
 * neither a PDF/A identification nor an output intent. Each test uses fresh folders, so every
 * report is named after "plain" in the output folder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ValdeVo.Sample.Tests
{
    public class ReportTests
    {
        [Fact]
        public void CheckWritesEachRequestedReport()
        {
            string dir = Helpers.NewFolder(), outDir = Helpers.NewFolder();
            string file = Helpers.MakePdf(Path.Combine(dir, "plain.pdf"), "1.7");

            // The test expects -x, -h and -m to request the three reports it reads below, and -l2b
            // to set the level reported as PDF/A-2b.
            Helpers.Process(file, outDir, "-l2b", "-x", "-h", "-m");

            XElement xml = XDocument.Load(Path.Combine(outDir, "plain.xml")).Root;
            Assert.Equal(file, (string)xml.Element("file"));
            Assert.Equal("PDF/A-2b", (string)xml.Element("level"));
            Assert.Equal("not compliant", (string)xml.Element("result"));
            // Assert.Equal on sequences also checks order, so the identification hit must come
            // before the output intent hit.
            Assert.Equal(new[] { "PDF/A identification for PDF/A-2b is missing", "Output intent is missing" },
                xml.Descendants("hit").Select(h => (string)h.Attribute("rule")));
            string html = File.ReadAllText(Path.Combine(outDir, "plain.html"));
            Assert.StartsWith("<body>", html);
            Assert.Contains("Output intent is missing", html);
            Assert.Contains("PDF/A identification for PDF/A-2b is missing", html);
            string mht = File.ReadAllText(Path.Combine(outDir, "plain.mht"));
            Assert.Matches("(?s)^<!DOCTYPE html>\\s*<html>\\s*<head>.*</head>\\s*<body>.*Output intent is missing.*</body>\\s*</html>", mht);
        }

        [Fact]
        public void ConversionReportNamesTheFixupsAndTheSavedFile()
        {
            string dir = Helpers.NewFolder(), outDir = Helpers.NewFolder();
            string file = Helpers.MakePdf(Path.Combine(dir, "plain.pdf"), "1.7");
            string profile = Path.Combine(dir, "gray.icc");
            // A 128-character file with "GRAY" at offset 16, where an ICC header keeps its colour
            // space field.
            File.WriteAllText(profile, new string(' ', 16) + "GRAY" + new string(' ', 108));

            Helpers.Process(file, outDir, "-o", "-l2b", "-i" + profile, "-x");

            XElement xml = XDocument.Load(Path.Combine(outDir, "plain.xml")).Root;
            Assert.Equal(new[] { "Write PDF/A identification for PDF/A-2b", "Embed output intent" },
                xml.Descendants("fixup").Select(f => (string)f.Attribute("name")));
            // Every fixup, not just the first, must report Success.
            Assert.All(xml.Descendants("fixup"), f => Assert.Equal("Success", (string)f.Attribute("status")));
            // The saved path is outDir plus the input's base name with ".pdf", as Process derives
            // it.
            Assert.Equal(Path.Combine(outDir, "plain.pdf"), (string)xml.Element("saved"));
        }

        [Fact]
        public void AnUnwritableReportLogsTheErrorAndTheOthersAreWritten()
        {
            string dir = Helpers.NewFolder(), outDir = Helpers.NewFolder();
            string file = Helpers.MakePdf(Path.Combine(dir, "plain.pdf"), "1.7");
            // A directory holding the XML report's name makes that one file unwritable while
            // leaving the HTML and MHT paths free.
            Directory.CreateDirectory(Path.Combine(outDir, "plain.xml"));

            string log = Helpers.Process(file, outDir, "-x", "-h", "-m");

            // The pattern allows leading zeros in the error code, so both 0x105 and 0x00000105
            // match.
            Assert.Matches(@"creating XML Report : .*plain.xml\s+PTB_EError: 0x0*105 \( the file can't be written\)", log);
            Assert.True(File.Exists(Path.Combine(outDir, "plain.html")));
            Assert.True(File.Exists(Path.Combine(outDir, "plain.mht")));
        }
    }
}
