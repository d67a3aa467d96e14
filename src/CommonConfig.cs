/*
 * Parses command-line arguments into read-only settings for a PDF preflight run: three required
 * positional values (a keycode, an existing input folder and an existing output folder), followed
 * by optional flags. Validation stops at the first problem, stores a message in error and returns.
 * Callers should therefore check error before using the other fields, which keep whatever values
 * were set up to that point. Flags that carry a value have it appended directly, with no space,
 * and paths given that way are checked for existence as they are read. The PDF/A level is resolved
 * only after all flags are scanned.
 */
using System;
using System.IO;


using ValdeVo.PDFEngine;
using static ValdeVo.PDFEngine.CPreflight;


namespace ValdeVo.Sample
{
    internal class CommonConfig
    {
        public readonly bool xmlreport_wanted = false;
        public readonly bool htmlreport_wanted = false;
        public readonly bool mhtreport_wanted = false;
        /// <summary>
        /// Null means parsing succeeded; any non-null text describes the first argument that was
        /// rejected.
        /// </summary>
        public readonly string error = null;
        public readonly string keycode; // required
        public readonly string inputFolder; // required
        public readonly string outputFolder; // required

        public readonly string fontfolder = null;
        public readonly string fontcachefolder = null;
        public readonly string substitutefile = null;
        public readonly string outputintentfile = null;

        public readonly bool check_only = true; // defaults to true
        public readonly bool removexmpmetadata = false;
        public readonly string lang = "en"; // default to en
        /// <summary>
        /// Stays at 1b when -l is absent or is given with no suffix.
        /// </summary>
        public readonly PTB_EPDFAVersion version = PTB_EPDFAVersion.PTB_EPDFAVersion__1b; // defaults to 1b

        public CommonConfig(string[] args, bool show_args)
        {
            // With show_args set, every argument is echoed with its index before any validation,
            // so rejected input is still shown.
            if (show_args)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    Console.WriteLine("args[{0}] = {1}", i, args[i]);
                }

            }
            // Fewer than three arguments leaves keycode and both folders null.
            if (args.Length < 3)
            {
                error = "not enough arguments (needs at least 3, but have " + args.Length + ")";
                return;
            }

            keycode = args[0];
            inputFolder = args[1];
            if (!Directory.Exists(inputFolder))
            {
                error = "the given inputfolder is not usable: " + inputFolder;
                return;
            }
            
            outputFolder = args[2];
            if (!Directory.Exists(outputFolder))
            {
                error = "the given outputfolder is not usable: " + outputFolder;
                return;
            }

            // Holds only the text of the last -l flag seen, and it is mapped to a version after
            // the loop. So if an invalid level comes before a bad path flag, the path error is the
            // one reported.
            string version_arg = "";
            // Flags start at index 3. Exact flags switch a setting on, and prefix flags take the
            // rest of the argument as their value, e.g. -f/fonts sets fontfolder to /fonts.
            // Repeating a flag overwrites the earlier value.
            for (int i = 3; i < args.Length; i++)
            {
                String option = args[i];
                if (option.Equals("-o"))
                {
                    check_only = false; // implicit - please do output mode!
                }
                else if (option.Equals("-d"))
                {
                    removexmpmetadata = true;
                }
                else if (option.Equals("-x"))
                {
                    xmlreport_wanted = true;
                }
                else if (option.Equals("-h"))
                {
                    htmlreport_wanted = true;
                }
                else if (option.Equals("-m"))
                {
                    mhtreport_wanted = true;
                }
                else if (option.StartsWith("-l"))
                {
                    // -l1b
                    version_arg = option.Substring(2);
                }
                else if (option.StartsWith("-f"))
                {
                    // Only folders that already exist are accepted; -f with no suffix yields an
                    // empty path, which Directory.Exists rejects.
                    fontfolder = option.Substring(2);
                    if (!Directory.Exists(fontfolder))
                    {
                        error = "the given fontfolder is not usable: " + fontfolder;
                        return;
                    }
                }
                else if (option.StartsWith("-c"))
                {
                    fontcachefolder = option.Substring(2);
                    if (!Directory.Exists(fontcachefolder))
                    {
                        error = "the given fontcachefolder is not usable: " + fontcachefolder;
                        return;
                    }
                }
                else if (option.StartsWith("-s"))
                {
                    // The -s and -i flags require existing files rather than folders, so they are
                    // checked with File.Exists.
                    substitutefile = option.Substring(2);
                    if (!System.IO.File.Exists(substitutefile))
                    {
                        error = "the given substitutefile is not usable: " + substitutefile;
                        return;
                    }
                }
                else if (option.StartsWith("-i"))
                {
                    outputintentfile = option.Substring(2);
                    if (!System.IO.File.Exists(outputintentfile))
                    {
                        error = "the given outputintentfile is not usable: " + outputintentfile;
                        return;
                    }
                }
                else
                {
                    // Anything else is rejected, including a bare value or an exact flag with
                    // trailing text such as -ox.
                    error = "invalid option: " + option;
                    return;
                }
            }

            // An empty suffix, as from a bare -l, keeps the default 1b. Matching is exact and
            // case-sensitive, so -l1B falls through to the error below.
            if (!String.IsNullOrEmpty(version_arg))
            {
                if (version_arg == "1a") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__1a; return; }
                if (version_arg == "1b") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__1b; return; }
                if (version_arg == "2a") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__2a; return; }
                if (version_arg == "2b") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__2b; return; }
                if (version_arg == "2u") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__2u; return; }
                if (version_arg == "3a") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__3a; return; }
                if (version_arg == "3b") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__3b; return; }
                if (version_arg == "3u") { version = PTB_EPDFAVersion.PTB_EPDFAVersion__3u; return; }
                error = "invalid option argument -l" + version_arg;
            }
        }
    } // class
}
