/*
 * Checks that the command line is parsed into the configuration object, whose fields are read back
 * by name through Helpers.Field. The arguments are a key, an input folder and an output folder,
 * followed by options. A non-null error field marks a rejected command line.
 */
using System.IO;
using Xunit;

namespace ValdeVo.Sample.Tests
{
    public class CommonConfigTests
    {
        [Fact]
        public void OptionsSetTheirFields()
        {
            string dir = Helpers.NewFolder();
            string profile = Path.Combine(dir, "profile.icc");
            // Only the path has to be usable here; the conversion itself would reject these three
            // bytes, because it reads the colour-space signature at offset 16.
            File.WriteAllText(profile, "icc");

            object cfg = Helpers.Config("KEY", dir, dir, "-o", "-d", "-x", "-h", "-m", "-l2b", "-i" + profile);

            Assert.Null(Helpers.Field(cfg, "error"));
            // All of these flags are set in one call, so the test shows that each one takes
            // effect, but not which letter sets which field.
            Assert.Equal(false, Helpers.Field(cfg, "check_only"));
            Assert.Equal(true, Helpers.Field(cfg, "removexmpmetadata"));
            Assert.Equal(true, Helpers.Field(cfg, "xmlreport_wanted"));
            Assert.Equal(true, Helpers.Field(cfg, "htmlreport_wanted"));
            Assert.Equal(true, Helpers.Field(cfg, "mhtreport_wanted"));
            Assert.Equal("PTB_EPDFAVersion__2b", Helpers.Field(cfg, "version").ToString());
            Assert.Equal(profile, Helpers.Field(cfg, "outputintentfile"));
        }

        [Theory]
        [InlineData("not enough arguments", "KEY", "{0}")]
        [InlineData("the given inputfolder is not usable", "KEY", "{0}/none", "{0}")]
        [InlineData("the given outputfolder is not usable", "KEY", "{0}", "{0}/none")]
        [InlineData("invalid option: -q", "KEY", "{0}", "{0}", "-q")]
        [InlineData("the given fontfolder is not usable", "KEY", "{0}", "{0}", "-f{0}/none")]
        [InlineData("the given fontcachefolder is not usable", "KEY", "{0}", "{0}", "-c{0}/none")]
        [InlineData("the given substitutefile is not usable", "KEY", "{0}", "{0}", "-s{0}/none")]
        [InlineData("the given outputintentfile is not usable", "KEY", "{0}", "{0}", "-i{0}/none")]
        [InlineData("invalid option argument -l9z", "KEY", "{0}", "{0}", "-l9z")]
        public void BadArgumentsGiveTheirError(string error, params string[] args)
        {
            string dir = Helpers.NewFolder();
            // Each {0} becomes a fresh empty folder, so {0}/none names a path that does not exist.
            object cfg = Helpers.Config(System.Array.ConvertAll(args, a => string.Format(a, dir)));

            // StartsWith lets the message carry more text after the expected start.
            Assert.StartsWith(error, (string)Helpers.Field(cfg, "error"));
        }
    }
}
