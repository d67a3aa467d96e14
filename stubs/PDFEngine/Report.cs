// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): XML and HTML reports,
// written in UTF-8 from what a check or conversion left in its TResultID.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ValdeVo.PDFEngine
{
    public static partial class CPreflight
    {
        public static CError.PTB_EError PTB_Report(TResultID idResult, string path, PTB_EReportType type, PTB_ETextLineEndings lineEndings,
            PTB_ETextEncoding encoding, UInt32 parts, PTB_EResultDetails details, string option, PTB_PreflightCB_Net progressCB, IntPtr progressData,
            UInt32 firstPage, UInt32 lastPage, IntPtr reserved)
        {
            var hits = idResult.hits.FindAll(h => h.page >= firstPage && h.page <= lastPage);
            string level = "PDF/A-" + LevelCode(idResult.level);
            string result = idResult.hits.Count == 0 ? "compliant" : "not compliant";
            string report;
            if (type == PTB_EReportType.kPTB_RepTXML_Results)
            {
                var xml = new XElement("report", new XElement("file", idResult.file), new XElement("level", level), new XElement("result", result),
                    new XElement("hits", hits.ConvertAll(h => new XElement("hit",
                        new XAttribute("rule", h.rule), new XAttribute("severity", Severity(h)), new XAttribute("page", h.page)))));
                if (idResult.converted)
                {
                    xml.Add(new XElement("fixups", idResult.fixups.ConvertAll(f => new XElement("fixup",
                        new XAttribute("name", f[0]), new XAttribute("status", f[1]), new XAttribute("reason", f[2])))),
                        new XElement("saved", idResult.savedPath));
                }
                report = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml + "\n";
            }
            else
            {
                var rows = new StringBuilder();
                Row(rows, "File", idResult.file);
                Row(rows, "Level", level);
                Row(rows, "Result", result);
                hits.ForEach(h => Row(rows, "Hit", h.rule + " (" + Severity(h) + ", page " + h.page + ")"));
                if (idResult.converted)
                {
                    idResult.fixups.ForEach(f => Row(rows, "Fixup", f[0] + ": " + f[1] + (f[2].Length > 0 ? " (" + f[2] + ")" : "")));
                    Row(rows, "Saved", idResult.savedPath ?? "");
                }
                bool head = (parts & (UInt32)PTB_EResultParts.kPTB_RPHTMLHead) != 0;
                bool body = (parts & (UInt32)PTB_EResultParts.kPTB_RPHTMLBody) != 0;
                report = (head ? "<head>\n<meta charset=\"utf-8\">\n<title>" + WebUtility.HtmlEncode(level + " report: " + idResult.file) + "</title>\n</head>\n" : "")
                    + (body ? "<body>\n<table>\n" + rows + "</table>\n</body>\n" : "");
                if (head && body)
                {
                    report = "<!DOCTYPE html>\n<html>\n" + report + "</html>\n";
                }
            }
            string newline = lineEndings == PTB_ETextLineEndings.kPTB_SRNCR ? "\r" : "\n";
            try
            {
                File.WriteAllText(path, report.Replace("\r\n", "\n").Replace("\n", newline), new UTF8Encoding(false));
            }
            catch (Exception)
            {
                return CError.PTB_EError.kPTB_writeError;
            }
            if (progressCB != null)
            {
                progressCB(1, 1, default(CProgress.PTB_EPreflightPart), new TStringID(), progressData);
            }
            return CError.PTB_EError.kPTB_noError;
        }

        static string Severity(THitID hit)
        {
            return hit.severity.ToString().Substring("kPTB_PRCIR_".Length);
        }

        static void Row(StringBuilder rows, string label, string value)
        {
            rows.Append("<tr><th>" + label + "</th><td>" + WebUtility.HtmlEncode(value) + "</td></tr>\n");
        }
    }
}
