using System.IO;
using Xunit;

namespace ValdeVo.Sample.Tests
{
    public class CheckTests
    {
        [Fact]
        public void CheckLogsAHitForEachBrokenRuleOfTheLevel()
        {
            string dir = Helpers.NewFolder();
            string file = Helpers.MakePdf(Path.Combine(dir, "plain.pdf"), "1.7");

            string log = Helpers.Process(file, Helpers.NewFolder(), "-l2b");

            Assert.Contains("Checking " + file + " for PDFA compliance", log);
            Assert.Contains("Hit with severity 'Error': PDF/A identification for PDF/A-2b is missing", log);
            Assert.Contains("Hit with severity 'Error': Output intent is missing", log);
            // At 2b the version limit is 1.7 and tagging is not tested, so neither rule may be
            // named; the four rules give progress steps of 1/4 to 4/4.
            Assert.DoesNotContain("PDF version", log);
            Assert.DoesNotContain("tagged", log);
            foreach (string percent in new[] { "25%", "50%", "75%", "100%" })
            {
                Assert.Contains(percent, log);
            }

            log = Helpers.Process(file, Helpers.NewFolder(), "-l1a");

            // For part 1 the version limit is 1.4, so the same 1.7 file now fails; five rules make
            // the first progress step 1/5, that is 20%.
            Assert.Contains("Hit with severity 'Error': PDF version is higher than 1.4", log);
            Assert.Contains("Hit with severity 'Error': PDF/A identification for PDF/A-1a is missing", log);
            Assert.Contains("Hit with severity 'Error': Document is not tagged", log);
            Assert.Contains("20%", log);
        }

        [Fact]
        public void CheckPassesAnIdentifiedEncryptionFreePdf()
        {
            string dir = Helpers.NewFolder();
            // The check only searches the text, so version 1.4, an /OutputIntents key and the
            // quoted pdfaid attributes meet every 1b rule.
            string file = Helpers.MakePdf(Path.Combine(dir, "good.pdf"), "1.4", "/OutputIntents [] ",
                "<< /Length 60 >>\nstream\n<rdf:Description pdfaid:part='1' pdfaid:conformance='B'/>\nendstream");

            Assert.DoesNotContain("Hit with", Helpers.Process(file, Helpers.NewFolder(), "-l1b"));

            // The rule only looks for /Encrypt in the text, so an appended trailer is enough to
            // break it.
            File.AppendAllText(file, "trailer\n<< /Encrypt 9 0 R >>\n");
            Assert.Contains("Hit with severity 'Error': Document is encrypted", Helpers.Process(file, Helpers.NewFolder(), "-l1b"));
        }

        [Fact]
        public void CheckOfAFileThatIsNoPdfLogsTheError()
        {
            string dir = Helpers.NewFolder();
            string file = Path.Combine(dir, "text.pdf");
            File.WriteAllText(file, "just text");

            // Text lacking the %PDF- header fails before any rule runs; the pattern allows any
            // count of leading zeros in the logged hex code.
            Assert.Matches(@"PTB_EError: 0x0*103 \( the file is not a PDF\)", Helpers.Process(file, Helpers.NewFolder()));
        }
    }
}
