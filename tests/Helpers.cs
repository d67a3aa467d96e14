/*
 * Builds test fixtures and drives the program's internal worker through reflection, so tests run
 * one file through the same code path without starting the executable. NewFolder gives a fresh
 * temporary directory and MakePdf writes a small PDF into it. Process then builds a config from
 * command-line style arguments, fills a nested UserData object and invokes doProcessFile, deriving
 * every output path from the config's flags. Config and Field are the reflection primitives
 * Process relies on; Field finds only public fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ValdeVo.Sample.Tests
{
    /// <summary>Reaches the program's internal classes as the program itself uses them.</summary>
    static class Helpers
    {
        static readonly Assembly program = typeof(InputQueue).Assembly;
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so each call yields a distinct
            // folder name.
            string dir = Path.Combine(Path.GetTempPath(), "pdfa-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static object Config(params string[] args)
        {
            // The args array and false are the constructor's two arguments; the all flags let a
            // non-public constructor be found.
            return Activator.CreateInstance(program.GetType("ValdeVo.Sample.CommonConfig"), all, null, new object[] { args, false }, null);
        }

        public static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name).GetValue(obj);
        }

        /// <summary>
        /// Runs Worker.doProcessFile on one file as Worker.Run does, with a config made from the
        /// options, and returns the file's log.
        /// </summary>
        public static string Process(string file, string outDir, params string[] options)
        {
            // The arguments begin with the key, then the file's own folder as input folder and
            // outDir, then the options, in command-line order.
            object cfg = Config(new[] { "KEY", Path.GetDirectoryName(file), outDir }.Concat(options).ToArray());
            string name = Path.Combine(outDir, Path.GetFileNameWithoutExtension(file));
            // When check_only is set, destFile stays null and no converted PDF path is passed to
            // the worker.
            string saveas = (bool)Field(cfg, "check_only") ? null : name + ".pdf";
            Type worker = program.GetType("ValdeVo.Sample.pdfaPilotDotNetSampleThreadSafe+Worker");
            object userData = Activator.CreateInstance(worker.GetNestedType("UserData", all));
            userData.GetType().GetField("destFile").SetValue(userData, saveas);
            userData.GetType().GetField("tab").SetValue(userData, "");
            // The using block closes the writer before the log is read back below, so any buffered
            // text is flushed to disk first.
            using (var log = new StreamWriter(name + ".log"))
            {
                userData.GetType().GetField("logstream").SetValue(userData, log);
                // The target is null, so doProcessFile must be static; each report path is null
                // unless its config flag is set.
                worker.GetMethod("doProcessFile", all).Invoke(null, new object[] {
                    file,
                    (bool)Field(cfg, "xmlreport_wanted") ? name + ".xml" : null,
                    (bool)Field(cfg, "htmlreport_wanted") ? name + ".html" : null,
                    (bool)Field(cfg, "mhtreport_wanted") ? name + ".mht" : null,
                    saveas, cfg, userData });
            }
            return File.ReadAllText(name + ".log");
        }

        /// <summary>
        /// Writes a one-page PDF with a classic xref table: catalog 1, pages 2, page 3, then the
        /// extra objects from 4 on.
        /// </summary>
        public static string MakePdf(string path, string version, string catalogExtra = "", params string[] extraObjects)
        {
            var objects = new[] {
                "<< /Type /Catalog /Pages 2 0 R " + catalogExtra + ">>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>",
            }.Concat(extraObjects).ToArray();
            var pdf = new StringBuilder("%PDF-" + version + "\n");
            // The subsection starts at object 0 with one entry more than there are objects; entry
            // 0 is the free-list head with generation 65535.
            var xref = new StringBuilder("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                // The offset is taken before the object is appended, so it points at "N 0 obj";
                // with version "1.7" the header "%PDF-1.7\n" puts object 1 at offset 9.
                xref.AppendFormat("{0:D10} 00000 n \n", pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            // startxref is the offset of the "xref" keyword; string lengths equal byte offsets
            // because ISO-8859-1 writes one byte per character.
            int startxref = pdf.Length;
            pdf.Append(xref).AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Length + 1, startxref);
            File.WriteAllText(path, pdf.ToString(), Encoding.GetEncoding("ISO-8859-1"));
            return path;
        }
    }
}
