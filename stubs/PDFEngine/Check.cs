// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): PDF/A checking. The file
// is read as Latin-1 text and tested against five rules; each broken rule is one hit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ValdeVo.PDFEngine
{
    public static partial class CPreflight
    {
        internal const int RuleVersion = 0, RuleEncryption = 1, RuleIdentification = 2, RuleOutputIntent = 3, RuleTagging = 4;
        internal static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        public static CError.PTB_EError PTB_CheckPDFA(string path, PTB_EPDFAVersion level, PTB_HitCB_Net hitCB, IntPtr hitData,
            PTB_PreflightCB_Net progressCB, IntPtr progressData, string password, TResultID idResult, IntPtr reserved)
        {
            string text;
            CError.PTB_EError err = ReadPDF(path, out text);
            if (err == CError.PTB_EError.kPTB_noError)
            {
                Check(text, path, level, hitCB, hitData, progressCB, progressData, idResult);
            }
            return err;
        }

        internal static CError.PTB_EError ReadPDF(string path, out string text)
        {
            text = null;
            try
            {
                text = Latin1.GetString(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                return CError.PTB_EError.kPTB_readError;
            }
            return text.StartsWith("%PDF-") ? CError.PTB_EError.kPTB_noError : CError.PTB_EError.kPTB_notAPDF;
        }

        /// <summary>"1b" for PTB_EPDFAVersion__1b.</summary>
        internal static string LevelCode(PTB_EPDFAVersion level)
        {
            string name = level.ToString();
            return name.Substring(name.Length - 2);
        }

        internal static string MaxVersion(PTB_EPDFAVersion level)
        {
            return LevelCode(level)[0] == '1' ? "1.4" : "1.7";
        }

        static string RuleName(int rule, PTB_EPDFAVersion level)
        {
            switch (rule)
            {
                case RuleVersion: return "PDF version is higher than " + MaxVersion(level);
                case RuleEncryption: return "Document is encrypted";
                case RuleIdentification: return "PDF/A identification for PDF/A-" + LevelCode(level) + " is missing";
                case RuleOutputIntent: return "Output intent is missing";
                default: return "Document is not tagged";
            }
        }

        static bool Passes(int rule, string text, PTB_EPDFAVersion level)
        {
            switch (rule)
            {
                case RuleVersion:
                    Match m = Regex.Match(text, @"^%PDF-(\d+)\.(\d+)");
                    string max = MaxVersion(level);
                    return m.Success && m.Groups[1].Value == "1" && int.Parse(m.Groups[2].Value) <= max[2] - '0';
                case RuleEncryption:
                    return !Regex.IsMatch(text, @"/Encrypt\b");
                case RuleIdentification:
                    string code = LevelCode(level);
                    return HasXmpValue(text, "pdfaid:part", code.Substring(0, 1))
                        && HasXmpValue(text, "pdfaid:conformance", code.Substring(1).ToUpperInvariant());
                case RuleOutputIntent:
                    return text.Contains("/OutputIntents");
                default:
                    return text.Contains("/StructTreeRoot");
            }
        }

        /// <summary>An XMP property with the value, as element or as attribute.</summary>
        static bool HasXmpValue(string text, string property, string value)
        {
            return Regex.IsMatch(text, "<" + property + @">\s*" + value + @"\s*</" + property + ">|"
                + property + @"\s*=\s*[""']" + value + @"[""']");
        }

        /// <summary>
        /// Tests the rules in order, reporting hits and progress. Returns the broken rules, or
        /// null when the hit callback halted the check.
        /// </summary>
        internal static List<int> Check(string text, string path, PTB_EPDFAVersion level, PTB_HitCB_Net hitCB, IntPtr hitData,
            PTB_PreflightCB_Net progressCB, IntPtr progressData, TResultID idResult)
        {
            idResult.file = path;
            idResult.level = level;
            UInt32 count = LevelCode(level)[1] == 'a' ? 5u : 4u;
            var broken = new List<int>();
            for (int rule = 0; rule < count; rule++)
            {
                if (!Passes(rule, text, level))
                {
                    broken.Add(rule);
                    var hit = new THitID { rule = RuleName(rule, level), severity = PTB_PRCERuleCheckSeverity.kPTB_PRCIR_Error, page = 0 };
                    idResult.hits.Add(hit);
                    if (hitCB != null && hitCB(idResult, hit.rule, hit, hit.severity, hit.page, hitData) == PTB_EHitCBResult.kPTB_HitResultHalt)
                    {
                        return null;
                    }
                }
                if (progressCB != null)
                {
                    progressCB(count, (UInt32)rule + 1, default(CProgress.PTB_EPreflightPart), new TStringID { text = RuleName(rule, level) }, progressData);
                }
            }
            return broken;
        }
    }
}
