// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): conversion to PDF/A.
// Each broken rule gets one fixup; the result is the input (header mended) plus an incremental
// update with new XMP metadata, an output intent and the catalog pointing at them. It embeds no
// fonts, and can't decrypt or tag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ValdeVo.PDFEngine
{
    public static partial class CPreflight
    {
        public static CError.PTB_EError PTB_ConvertPDFA(string path, PTB_EPDFAVersion level, PTB_FixupCB_Net fixupCB, IntPtr fixupData,
            PTB_HitCB_Net hitCB, IntPtr hitData, PTB_PreflightCB_Net progressCB, IntPtr progressData, PTB_SaveCB_Net saveCB, IntPtr saveData,
            string fontfolder, string fontcachefolder, string substitutefile, string outputintentfile, bool removexmpmetadata,
            bool option1, string option2, string option3, string option4, string option5, string option6, bool option7,
            UInt32 firstPage, UInt32 lastPage, string password, TResultID idResult, IntPtr reserved)
        {
            string text;
            CError.PTB_EError err = ReadPDF(path, out text);
            if (err != CError.PTB_EError.kPTB_noError)
            {
                return err;
            }
            List<int> broken = Check(text, path, level, hitCB, hitData, progressCB, progressData, idResult);
            if (broken == null)
            {
                return CError.PTB_EError.kPTB_conversionFailed;
            }
            idResult.converted = true;

            string output = text;
            var newObjects = new List<string>(); // numbered from the trailer's /Size on
            string entries = ""; // new catalog entries
            Match root = LastMatch(text, @"/Root\s+(\d+)\s+(\d+)\s+R");
            Match size = LastMatch(text, @"/Size\s+(\d+)");
            Match prev = LastMatch(text, @"startxref\s+(\d+)");
            string catalog = root.Success ? ObjectText(text, root.Groups[1].Value, root.Groups[2].Value) : null;
            catalog = catalog == null ? null : Dictionary(catalog);
            bool updatable = catalog != null && size.Success && prev.Success;
            int first = size.Success ? int.Parse(size.Groups[1].Value) : 0;
            bool failed = false;
            foreach (int rule in broken)
            {
                string name, reason = null;
                switch (rule)
                {
                    case RuleVersion:
                        name = "Set PDF version to " + MaxVersion(level);
                        output = "%PDF-" + MaxVersion(level) + output.Substring(8);
                        break;
                    case RuleEncryption:
                        name = "Remove encryption";
                        reason = "the stand-in can't decrypt a document";
                        break;
                    case RuleIdentification:
                        name = "Write PDF/A identification for PDF/A-" + LevelCode(level);
                        if (updatable)
                        {
                            newObjects.Add(MetadataStream(text, catalog, level, removexmpmetadata));
                            entries += "/Metadata " + (first + newObjects.Count - 1) + " 0 R ";
                            catalog = Regex.Replace(catalog, @"/Metadata\s+\d+\s+\d+\s+R", "");
                        }
                        break;
                    case RuleOutputIntent:
                        name = "Embed output intent";
                        if (updatable)
                        {
                            reason = OutputIntent(outputintentfile, first, newObjects, ref entries);
                        }
                        break;
                    default:
                        name = "Tag document";
                        reason = "the stand-in can't tag a document";
                        break;
                }
                if (!updatable && (rule == RuleIdentification || rule == RuleOutputIntent))
                {
                    reason = "the document catalog or trailer is not plain text in the file";
                }
                failed |= reason != null;
                idResult.fixups.Add(new[] { name, reason == null ? "Success" : "Failure", reason ?? "" });
                if (fixupCB != null)
                {
                    fixupCB(name, reason == null ? PTB_EFixupState.kPTB_FXSSuccess : PTB_EFixupState.kPTB_FXSFailure, new TStringID { text = reason }, fixupData);
                }
            }
            if (fixupCB != null)
            {
                fixupCB("", PTB_EFixupState.kPTB_FXSAllDone, new TStringID(), fixupData);
            }
            if (failed)
            {
                return CError.PTB_EError.kPTB_conversionFailed;
            }

            string savePath = saveCB == null ? null : saveCB(idResult, default(PTB_ESaveAsReason), default(PTB_ESaveAsReasonPDFX),
                default(PTB_EPDFXVersion), default(PTB_ESaveAsReasonPDFA), level, new TStringID { text = path }, saveData);
            if (savePath == null)
            {
                return CError.PTB_EError.kPTB_noError;
            }
            var pdf = new StringBuilder(output);
            if (newObjects.Count > 0)
            {
                if (!output.EndsWith("\n") && !output.EndsWith("\r"))
                {
                    pdf.Append('\n');
                }
                var xref = new StringBuilder("xref\n" + root.Groups[1].Value + " 1\n");
                var objects = new StringBuilder();
                for (int i = 0; i < newObjects.Count; i++)
                {
                    objects.AppendFormat("{0:D10} 00000 n \n", pdf.Length);
                    pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", first + i, newObjects[i]);
                }
                xref.AppendFormat("{0:D10} {1:D5} n \n{2} {3}\n", pdf.Length, int.Parse(root.Groups[2].Value), first, newObjects.Count).Append(objects);
                pdf.AppendFormat("{0} {1} obj\n<< {2}{3}\nendobj\n", root.Groups[1].Value, root.Groups[2].Value, entries, catalog.Substring(2));
                int startxref = pdf.Length;
                pdf.Append(xref).AppendFormat("trailer\n<< /Size {0} /Root {1} {2} R /Prev {3} >>\nstartxref\n{4}\n%%EOF\n",
                    first + newObjects.Count, root.Groups[1].Value, root.Groups[2].Value, prev.Groups[1].Value, startxref);
            }
            try
            {
                File.WriteAllBytes(savePath, Latin1.GetBytes(pdf.ToString()));
            }
            catch (Exception)
            {
                return CError.PTB_EError.kPTB_writeError;
            }
            idResult.savedPath = savePath;
            return CError.PTB_EError.kPTB_noError;
        }

        static Match LastMatch(string text, string pattern)
        {
            return Regex.Match(text, pattern, RegexOptions.RightToLeft);
        }

        /// <summary>The last plain-text definition of an object, up to its endobj; null if none.</summary>
        static string ObjectText(string text, string number, string generation)
        {
            Match m = LastMatch(text, @"(?<!\d)" + number + @"\s+" + generation + @"\s+obj\b");
            int end = m.Success ? text.IndexOf("endobj", m.Index) : -1;
            return end < 0 ? null : text.Substring(m.Index, end - m.Index);
        }

        /// <summary>The object's first dictionary, nested ones and strings skipped; null if none.</summary>
        static string Dictionary(string obj)
        {
            int start = obj.IndexOf("<<"), depth = 0;
            for (int i = start; start >= 0 && i < obj.Length; i++)
            {
                if (obj[i] == '(')
                {
                    for (int parens = 0; i < obj.Length; i++)
                    {
                        if (obj[i] == '\\') i++;
                        else if (obj[i] == '(') parens++;
                        else if (obj[i] == ')' && --parens == 0) break;
                    }
                }
                else if (obj[i] == '<' && i + 1 < obj.Length && obj[i + 1] == '<')
                {
                    depth++;
                    i++;
                }
                else if (obj[i] == '>' && i + 1 < obj.Length && obj[i + 1] == '>')
                {
                    i++;
                    if (--depth == 0) return obj.Substring(start, i + 1 - start);
                }
                else if (obj[i] == '<')
                {
                    i = obj.IndexOf('>', i);
                    if (i < 0) break;
                }
            }
            return null;
        }

        /// <summary>
        /// A metadata stream holding the level's identification and, unless removexmpmetadata is
        /// set, the old packet's descriptions that hold no pdfaid.
        /// </summary>
        static string MetadataStream(string text, string catalog, PTB_EPDFAVersion level, bool removexmpmetadata)
        {
            string code = LevelCode(level);
            var xmp = new StringBuilder("<?xpacket begin=\"\u00EF\u00BB\u00BF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n"
                + "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\">\n<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">\n"
                + "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\">\n"
                + "<pdfaid:part>" + code[0] + "</pdfaid:part>\n<pdfaid:conformance>" + char.ToUpperInvariant(code[1]) + "</pdfaid:conformance>\n"
                + "</rdf:Description>\n");
            Match metadata = Regex.Match(catalog, @"/Metadata\s+(\d+)\s+(\d+)\s+R");
            string old = metadata.Success && !removexmpmetadata ? ObjectText(text, metadata.Groups[1].Value, metadata.Groups[2].Value) : null;
            if (old != null)
            {
                foreach (Match description in Regex.Matches(old, @"<rdf:Description\b[^>]*/>|<rdf:Description\b.*?</rdf:Description>", RegexOptions.Singleline))
                {
                    if (!description.Value.Contains("pdfaid"))
                    {
                        xmp.Append(description.Value).Append('\n');
                    }
                }
            }
            xmp.Append("</rdf:RDF>\n</x:xmpmeta>\n<?xpacket end=\"w\"?>");
            return "<< /Type /Metadata /Subtype /XML /Length " + xmp.Length + " >>\nstream\n" + xmp + "\nendstream";
        }

        /// <summary>
        /// Adds the profile's stream and an OutputIntent dictionary to newObjects, and the catalog
        /// entry to entries. Returns the reason it can't, or null.
        /// </summary>
        static string OutputIntent(string profilePath, int first, List<string> newObjects, ref string entries)
        {
            if (string.IsNullOrEmpty(profilePath))
            {
                return "no output intent profile was given (-i)";
            }
            byte[] icc;
            try
            {
                icc = File.ReadAllBytes(profilePath);
            }
            catch (Exception)
            {
                return "the output intent profile can't be read";
            }
            string space = icc.Length >= 20 ? Latin1.GetString(icc, 16, 4) : "";
            int n = space == "GRAY" ? 1 : space == "RGB " ? 3 : space == "CMYK" ? 4 : 0;
            if (n == 0)
            {
                return "the output intent profile's colour space is not GRAY, RGB or CMYK";
            }
            string identifier = Path.GetFileNameWithoutExtension(profilePath).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            newObjects.Add("<< /N " + n + " /Length " + icc.Length + " >>\nstream\n" + Latin1.GetString(icc) + "\nendstream");
            newObjects.Add("<< /Type /OutputIntent /S /GTS_PDFA1 /OutputConditionIdentifier (" + identifier
                + ") /DestOutputProfile " + (first + newObjects.Count - 1) + " 0 R >>");
            entries += "/OutputIntents [" + (first + newObjects.Count - 1) + " 0 R] ";
            return null;
        }
    }
}
