/*
 * Runs a command-line batch that checks PDF files for PDF/A compliance or converts them, spreading
 * the files over several worker threads. Main prints the library version and exits with code 100
 * unless the library reports itself thread-safe. It then parses the arguments into a CommonConfig,
 * fills InputQueue from the input folder, initializes the library and starts one Worker per
 * logical processor, capped at the queue length. Each Worker initializes the library on its own
 * thread and pulls file paths from the shared InputQueue until it gets null. For each file it
 * writes a log and, as configured, a PDF and XML, HTML or MHT reports to the output folder.
 * Library callbacks receive that file's state as a UserData block behind an unmanaged pointer, and
 * console output from all workers goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
// SAMPLE to demonstrate how qualenor pdfEngine SDK can be used with a multithreaded application.
// The sample provides a simple command line invocation of pdfEngine to process PDF files.
// The sample NEEDS NET 4.0 or LATER to execute
namespace ValdeVo.Sample
{
    using PDFEngine;
    using static PDFEngine.CLib;
    using static PDFEngine.CError;
    using static PDFEngine.CPreflight;
    using static PDFEngine.CCertify;
    using static PDFEngine.CProgress;
    using static PDFEngine.CLayers;

    /// <summary>
    /// Entry class. Main sets up the library and the configuration, and ProcessInputFiles runs the
    /// workers. The static helpers turn library error codes and string IDs into .NET text for both
    /// Main and Worker.
    /// </summary>
    class pdfaPilotDotNetSampleThreadSafe
    {
        /// <summary>
        /// Prints the command-line synopsis. Main calls it only after CommonConfig reports an
        /// argument error.
        /// </summary>
        static void usage()
        {
            Console.WriteLine("USAGE:");
            Console.WriteLine("  pdfaPilotDotNetSampleThreadSafe <keycode> <inputfolder> <outputfolder> [ -o [ -x -h -m [ -f<fontfolder> -c<fontcachefolder> -s<substitutefile> -i<outputintentfile> -d ] ] ]");
        }
        /// <summary>
        /// Every failure path here ends the process with exit code 100. PTB_LibInit is reached only
        /// after the version check and the argument check have both passed.
        /// </summary>
        static void Main(string[] argv)
        {
            // Process exit code. It stays 0 on success and becomes 100 when argument parsing,
            // library initialization or file processing fails in this thread.
            int exitResult = 0;

            // print version info
            try
            {
                // The call below fills this object in place. Its x64 and threadSafe flags drive
                // both the banner text and the thread-safety check.
                TVersion Version = new PDFEngine.CLib.TVersion();
                CLib.PTB_LibAPIGetVersion(Version);

                // Builds the banner suffix. With both flags set it becomes " (x64 threadSafe)",
                // with only x64 it is " (x64)", and with neither flag it stays empty.
                string options = string.Empty;
                if (Version.x64)
                    options += "x64";

                if (Version.threadSafe)
                {
                    if (options.Length > 0)
                    {
                        options += " ";
                    }
                    options += "threadSafe";
                }

                if (options.Length > 0)
                    options = " (" + options + ")";

                Console.WriteLine("qualenor pdfEngine SDK {0}.{1}.{2}{3}",
                                         Version.pdfEngineVersion, Version.apiVersion, Version.buildNumber, options);
                // The worker threads started later call into the library at the same time. A build
                // that does not report thread safety therefore ends the process with exit code 100
                // before any initialization.
                if (!Version.threadSafe)
                {
                    Console.WriteLine("the used pdfEngine library does not provide the required thread safety");
                    Environment.Exit(100);
                }
            }
            // if the dynamically loading of the library failed, this error is delivered in the SDK wrapper class
            catch (Exception ex)
            {
                Console.WriteLine("Exception catched: " + ex.Message);
                Environment.Exit(100);
            }

            // A non-null cfg.error means the arguments were rejected. The message and the usage
            // text are printed and the process exits with 100 before any file is queued.
            var cfg = new CommonConfig(argv, true);
            if (cfg.error != null)
            {
                Console.WriteLine(cfg.error);
                usage();
                exitResult = 100;
                Environment.Exit(exitResult);
            }

            // add initial files to input queue
            InputQueue.collect(cfg.inputFolder);

            // Tracks whether Main's PTB_LibInit succeeded. PTB_LibRelease below runs only after a
            // successful init, even when ProcessInputFiles throws.
            bool initialized = false;
            try
            {
                Console.WriteLine("main: initializing pdfEngine Lib ...");
                // Main initializes the library once before any worker starts, passing null for the
                // two middle arguments. require_noErr turns a failing code into an exception, so
                // initialized stays false in that case.
                PTB_EError ret = PDFEngine.CLib.PTB_LibInit(cfg.keycode, null, null, cfg.lang);
                require_noErr(ret);
                initialized = true;

                // Blocks until every worker thread has ended. The release below therefore never
                // runs while a worker is still inside the library.
                ProcessInputFiles(cfg);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception catched: " + ex.Message);
                exitResult = 100;
            }

            if (initialized)
            {
                // Runs only after all workers have been joined, which means after each worker's
                // own release attempt.
                Console.WriteLine("main: releasing pdfEngine Lib ...");
                PDFEngine.CLib.PTB_LibRelease();
                initialized = false;
            }
            // Environment.Exit ends the process with exitResult directly, so the exit code is
            // either 0 or 100.
            Environment.Exit(exitResult);
        }

        // process input files in separate Threads which are processed concurrently
        private static void ProcessInputFiles(CommonConfig cfg)
        {
            // number of threads is blindly based on the number of logical addressable processors on your system
            // this does not match the reality on any current system at all
            // for example on different Intel platforms a physical processor Intel i7 2600
            // can have 4 cores or more and 1 or 2 threads per core (call it hyper threading)
            // If you have as much cores as you get threads this will be a critical approach.
            // It means more things can share the cpu, but it may not be able to run at the
            // same clock speeds. In this simple sample we ignore such performance considerations
            int numThreads = Environment.ProcessorCount;
            // Caps the thread count at the number of queued files. For example, 8 logical
            // processors and 3 files give 3 threads. An empty queue gives none, and the join loop
            // then finishes at once.
            int QueueSize = InputQueue.size();
            if (numThreads > QueueSize)
            {
                numThreads = QueueSize;
            }
            Console.WriteLine("running with " + numThreads + " concurrent Threads ...");

            List<Thread> threads = new List<Thread>();
            for (int i = 0; i < numThreads; i++)
            {
                // Each thread gets its own Worker object, but all workers share the same cfg
                // instance and pull from the same static InputQueue.
                var w = new Worker(cfg);
                var t = new Thread(new ThreadStart(w.Run));
                // This name is the prefix SynchronizedConsoleLog puts before every console line,
                // for example "Worker #2 - processing: ...".
                t.Name = "Worker #" + (i + 1);
                threads.Add(t);
                t.Start();
            }
            // Joining in start order is enough. Join waits for each thread in turn, so the method
            // returns only once all of them have ended.
            foreach (Thread t in threads)
            {
                t.Join();
            }
        }

        /// <summary>
        /// Turns any non-success code into an exception. The message holds the numeric code in
        /// hexadecimal and, when the library supplies one, its message text in parentheses. Callers
        /// use it to leave their surrounding try block at the first failure.
        /// </summary>
        static void require_noErr(PTB_EError err)
        {
            if (err != PTB_EError.kPTB_noError)
            {
                string msg = "PTB_EError: 0x" + err.ToString("X");
                string errorString = getErrorString(err);
                if (!string.IsNullOrEmpty(errorString))
                {
                    msg += " ( " + errorString + ")";
                }
                throw (new Exception(msg));
            }
        }

        /// <summary>
        /// Copies a library string into a .NET string. An invalid ID, a failed length query or a
        /// failed read each yield an empty string, never an exception, so callback output simply
        /// shows blanks on failure.
        /// </summary>
        static string getString(TStringID idString)
        {
            if (CStrings.PTB_IsValidStringID(idString))
            {
                // The length reported by PTB_StringLength sizes the StringBuilder, and the same
                // size object is then handed to the read call.
                TSizeType strSize = new TSizeType();
                PTB_EError ret = CStrings.PTB_StringLength(idString, strSize);
                if (ret != PTB_EError.kPTB_noError) { return string.Empty; }
                StringBuilder outStr = new StringBuilder(Convert.ToInt32(strSize.size));
                ret = CStrings.PTB_StringGetAndRelease(idString, outStr, strSize);
                if (ret != PTB_EError.kPTB_noError) { return string.Empty; }
                return outStr.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Fetches the library's message text for an error code. The result can be empty, which
        /// both error formatters treat as having no text to append.
        /// </summary>
        static string getErrorString(PTB_EError err)
        {
            TStringID idString = new TStringID();
            PDFEngine.CError.PTB_GetErrorMessage(err, idString);
            return getString(idString);
        }

        /// <summary>
        /// Per-thread processing loop plus the static callbacks the library calls during checking,
        /// conversion and reporting. Instance state is only the shared config and this worker's
        /// init flag. Per-file state reaches the callbacks through the userData pointer.
        /// </summary>
        class Worker
        {
            readonly CommonConfig cfg;
            bool initialized;
            /// <summary>
            /// Static, so one lock object is shared by every Worker and console lines from
            /// different threads do not interleave.
            /// </summary>
            static object consoleLog = new object();

            public Worker(CommonConfig cfg)
            {
                this.cfg = cfg;
            }

            /// <summary>
            /// Initializes the library on this thread, handles files until the queue returns null,
            /// then releases the library only if its own init succeeded. If init fails, this thread
            /// returns without taking anything from the queue, so queued files are left for the
            /// other workers.
            /// </summary>
            public void Run()
            {
                try
                {
                    SynchronizedConsoleLog("initializing pdfEngine SDK ...");
                    PTB_EError ret = CLib.PTB_LibInit(cfg.keycode, null, null, cfg.lang);
                    pdfaPilotDotNetSampleThreadSafe.require_noErr(ret);
                    initialized = true;
                }
                catch (Exception ex)
                {
                    SynchronizedConsoleLog("Exception catched: " + ex.Message);
                    return;
                }

                while (true)
                {
                    string f = InputQueue.next();
                    if (f == null)
                    {
                        break;
                    }
                    SynchronizedConsoleLog("processing: " + f);

                    // Output names keep only the input's base name. "scan.v2.pdf" becomes
                    // "scan.v2", which gives "scan.v2.pdf", "scan.v2.xml" and so on in the output
                    // folder. Inputs sharing a base name therefore map to the same output paths.
                    string basename = Path.GetFileNameWithoutExtension(f);
                    // A null saveasfile selects check-only mode in doProcessFile. A null report
                    // path skips that report.
                    string saveasfile = cfg.check_only ? null : Path.Combine(cfg.outputFolder, basename + ".pdf");
                    string xmlfile = !cfg.xmlreport_wanted ? null : Path.Combine(cfg.outputFolder, basename + ".xml");
                    string htmlfile = !cfg.htmlreport_wanted ? null : Path.Combine(cfg.outputFolder, basename + ".html");
                    string mhtfile = !cfg.mhtreport_wanted ? null : Path.Combine(cfg.outputFolder, basename + ".mht");
                    // The log file is created for every input, even in check-only mode with no
                    // reports requested.
                    string logfile = Path.Combine(cfg.outputFolder, basename + ".log");

                    // Fresh state for each file. destFile feeds saveCB, sequenceSaveCB and
                    // compareCB, lastval and tab feed the progress and indentation text, and
                    // logstream is this file's log.
                    UserData userData = new UserData();
                    userData.destFile = saveasfile;
                    userData.lastval = 0;
                    userData.tab = "";
                    try
                    {
                        // If creating the log or processing the file throws, the exception goes to
                        // the console and the loop moves on to the next file. The finally block
                        // closes the log either way.
                        userData.logstream = new StreamWriter(logfile);
                        doProcessFile(f, xmlfile, htmlfile, mhtfile, saveasfile, cfg, userData);
                    }
                    catch (Exception ex)
                    {
                        SynchronizedConsoleLog("caught Exception " + ex.Message);
                    }
                    finally
                    {
                        if (userData.logstream != null)
                        {
                            userData.logstream.Close();
                            userData.logstream = null;
                        }
                    }
                }

                if (initialized)
                {
                    // A failing release is logged, not rethrown, so the thread still ends normally
                    // and Main's Join returns.
                    try
                    {
                        SynchronizedConsoleLog("releasing pdfEngine Lib ...");
                        CLib.PTB_LibRelease();
                        initialized = false;
                    }
                    catch (Exception ex)
                    {
                        SynchronizedConsoleLog("Exception catched: " + ex.Message);
                    }
                }
            }

            #region pdfEngine Callbacks
            /// <summary>
            /// Reads the dynamic parameter's name. Only a parameter named "test" gets a value, the
            /// string "100"; every other parameter is left unchanged.
            /// </summary>
            public static void modifyDynParamCB(TDynParamID idParam, IntPtr userData)
            {
                TStringID idString = new TStringID();
                PDFEngine.CPreflight.PTB_PRCGetDynParamData(idParam, CPreflight.PTB_PRCEDataType.kPTB_PRCDPName, idString);
                string pName = getString(idString);
                if (pName == "test")
                {
                    PDFEngine.CPreflight.PTB_PRCSetDynParamValueString(idParam, "100");
                }
            }
            /// <summary>
            /// Prints a dynamic parameter as "name = value" on the console. Both parts come from
            /// getString, so unreadable strings print as empty.
            /// </summary>
            public static void listDynParamCB(TDynParamID idParam, IntPtr userData)
            {
                TStringID idStringName = new TStringID();
                TStringID idStringValue = new TStringID();
                PDFEngine.CPreflight.PTB_PRCGetDynParamData(idParam, PDFEngine.CPreflight.PTB_PRCEDataType.kPTB_PRCDPName, idStringName);
                PDFEngine.CPreflight.PTB_PRCGetDynParamData(idParam, PDFEngine.CPreflight.PTB_PRCEDataType.kPTB_PRCDPValue, idStringValue);
                string pName = getString(idStringName);
                string pValue = getString(idStringValue);
                SynchronizedConsoleLog("Variable: " + pName + " = " + pValue);
            }
            /// <summary>
            /// Prints one language name per call to the console.
            /// </summary>
            public static bool listLangCB(TStringID idLang, IntPtr userData)
            {
                SynchronizedConsoleLog("Lang: " + getString(idLang));
                return true;  // continue
            }
            /// <summary>
            /// Writes a fixup's name, status and optional reason to the file's log, skipping the
            /// kPTB_FXSAllDone notification entirely. States other than success or failure leave
            /// the status text empty.
            /// </summary>
            public static void fixupCB(string fixupName, CPreflight.PTB_EFixupState state, TStringID idReason, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                if (state != CPreflight.PTB_EFixupState.kPTB_FXSAllDone)
                {
                    d.logstream.WriteLine(d.tab + "Fixup \"" + fixupName + "\"");
                    string stateStr = "";
                    switch (state)
                    {
                        case CPreflight.PTB_EFixupState.kPTB_FXSSuccess:
                            stateStr += "Success";
                            break;
                        case CPreflight.PTB_EFixupState.kPTB_FXSFailure:
                            stateStr += "Failure";
                            break;
                    }
                    d.logstream.WriteLine(d.tab + "  Status: " + stateStr);

                    string reasonStr = getString(idReason);
                    if (!string.IsNullOrEmpty(reasonStr))
                    {
                        d.logstream.WriteLine(d.tab + "  Reason: " + reasonStr);
                    }
                }
            }
            /// <summary>
            /// Logs each rule hit as, for example, "Hit with severity 'Warning': &lt;rule&gt;". A
            /// severity outside the three listed leaves the quotes empty.
            /// </summary>
            public static CPreflight.PTB_EHitCBResult hitCB(TResultID idResult, string ruleName, THitID idHit, CPreflight.PTB_PRCERuleCheckSeverity ruleSev, UInt32 pageNum, IntPtr userData)
            {
                string hitStr = "Hit with severity '";
                switch (ruleSev)
                {
                    case CPreflight.PTB_PRCERuleCheckSeverity.kPTB_PRCIR_Info:
                        hitStr += "Info";
                        break;
                    case CPreflight.PTB_PRCERuleCheckSeverity.kPTB_PRCIR_Warning:
                        hitStr += "Warning";
                        break;
                    case CPreflight.PTB_PRCERuleCheckSeverity.kPTB_PRCIR_Error:
                        hitStr += "Error";
                        break;
                }
                hitStr += "': " + ruleName;

                UserData d = UnMarshallUserData(userData);
                d.logstream.WriteLine(d.tab + hitStr);
                return (CPreflight.PTB_EHitCBResult.kPTB_HitResultContinue);  // return PTB_HitResultHalt to break the processing
            }
            /// <summary>
            /// Chooses where the converted PDF is written: destFile when set, otherwise the
            /// library's current path when its ID is valid, otherwise null. In this worker saveCB
            /// is registered only in the conversion branch, where destFile equals the non-empty
            /// saveasfile, so the first branch is the one taken.
            /// </summary>
            public static string saveCB(TResultID idResult, CPreflight.PTB_ESaveAsReason reason, CPreflight.PTB_ESaveAsReasonPDFX reasonPDFX, CPreflight.PTB_EPDFXVersion versionPDFX, CPreflight.PTB_ESaveAsReasonPDFA reasonPDFA, CPreflight.PTB_EPDFAVersion versionPDFA, TStringID idCurrentPath, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                if (d.destFile != null)
                {
                    SynchronizedConsoleLog2(string.Format("Saving PDF file: {0}", d.destFile), d.logstream);
                    return d.destFile;
                }
                else if (CStrings.PTB_IsValidStringID(idCurrentPath))
                {
                    string curPath = getString(idCurrentPath);
                    SynchronizedConsoleLog2(string.Format("Saving PDF file: {0}", curPath), d.logstream);
                    return curPath;
                }
                return null;  // return NULL to break conversion to continue (with the same input file path) 
            }
            /// <summary>
            /// Rebuilds a managed UserData from the block doProcessFile allocated. A zero pointer
            /// yields userDataDefaults. Each call reads a separate struct copy from that block.
            /// </summary>
            static UserData UnMarshallUserData(IntPtr pUserData)
            {
                UserData d = userDataDefaults;
                if (pUserData != IntPtr.Zero)
                {
                    d = (UserData)Marshal.PtrToStructure(
                        pUserData, typeof(UserData));
                }
                return d;
            }
            /// <summary>
            /// Per-file state handed to callbacks through unmanaged memory. The strings are
            /// marshalled into the block as copies, and the StreamWriter field is marshalled as an
            /// IUnknown interface pointer.
            /// </summary>
            internal struct UserData
            {
                public uint lastval;
                public string destFile;
                public string tab;
                [MarshalAs(UnmanagedType.IUnknown)]
                public StreamWriter logstream;
            }
            /// <summary>
            /// Never assigned, so it holds default values: lastval is zero and the strings and the
            /// writer are null.
            /// </summary>
            static readonly UserData userDataDefaults;
            /// <summary>
            /// Called during sequence processing. Report and action saves are only logged and
            /// return null. Any other reason picks the output path the way saveCB does: destFile
            /// first, then a valid current path, else null.
            /// </summary>
            public static string sequenceSaveCB(CPreflight.PTB_ESequenceReason reason, TStringID idCurrentPath, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                if (reason == CPreflight.PTB_ESequenceReason.kPTB_SQR_ReportSave)
                {
                    string curPath = getString(idCurrentPath);
                    SynchronizedConsoleLog2(string.Format("Saving report file: {0}", curPath), d.logstream);
                }
                else if (reason == CPreflight.PTB_ESequenceReason.kPTB_SQR_ActionSave)
                {
                    string curPath = getString(idCurrentPath);
                    SynchronizedConsoleLog2(string.Format("Created action file: {0}", curPath), d.logstream);
                }
                else if (d.destFile != null)
                {
                    SynchronizedConsoleLog2(string.Format("Saving PDF file: {0}", d.destFile), d.logstream);
                    return d.destFile;
                }
                else if (CStrings.PTB_IsValidStringID(idCurrentPath))
                {
                    string curPath = getString(idCurrentPath);
                    SynchronizedConsoleLog2(string.Format("Saving PDF file: {0}", curPath), d.logstream);
                    return curPath;
                }
                return null;  // return NULL to break conversion to continue (with the same input file path) 
            }
            /// <summary>
            /// Logs sequence progress. At kPTB_SQSBegin the last non-empty one of profile, rule,
            /// fixup and action names the step; with both profile and rule set, for example, the
            /// text is "with Rule: ...". Result states are logged with the tab prefix, and
            /// kPTB_SQSEnd logs the end of the step.
            /// </summary>
            public static void sequenceCB(string profile, string rule, string fixup, string action, CPreflight.PTB_ESequenceState state, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                string tab = d.tab;
                switch (state)
                {
                    case CPreflight.PTB_ESequenceState.kPTB_SQSBegin:
                        tab = "\t";
                        string begin = "";
                        if (!string.IsNullOrEmpty(profile))
                        {
                            begin = "with Profile: \"" + profile + "\"";
                        }
                        if (!string.IsNullOrEmpty(rule))
                        {
                            begin = "with Rule: \"" + rule + "\"";
                        }
                        if (!string.IsNullOrEmpty(fixup))
                        {
                            begin = "with Fixup: \"" + fixup + "\"";
                        }
                        if (!string.IsNullOrEmpty(action))
                        {
                            begin = "with Action: \"" + action + "\"";
                        }
                        SynchronizedConsoleLog2("Sequence step begins " + begin, d.logstream);
                        break;
                    case CPreflight.PTB_ESequenceState.kPTB_SQSNone:
                        SynchronizedConsoleLog2(tab + "Sequence result: None", d.logstream);
                        break;
                    case CPreflight.PTB_ESequenceState.kPTB_SQSInfo:
                        SynchronizedConsoleLog2(tab + "Sequence result: Info", d.logstream);
                        break;
                    case CPreflight.PTB_ESequenceState.kPTB_SQSWarning:
                        SynchronizedConsoleLog2(tab + "Sequence result: Warning", d.logstream);
                        break;
                    case CPreflight.PTB_ESequenceState.kPTB_SQSError:
                        SynchronizedConsoleLog2(tab + "Sequence result: Error", d.logstream);
                        break;
                    case CPreflight.PTB_ESequenceState.kPTB_SQSSuccess:
                        SynchronizedConsoleLog2(tab + "Sequence result: Success", d.logstream);
                        break;
                    case CPreflight.PTB_ESequenceState.kPTB_SQSFailure:
                        SynchronizedConsoleLog2(tab + "Sequence result: Failure", d.logstream);
                        break;
                    case CPreflight.PTB_ESequenceState.kPTB_SQSEnd:
                        tab = "";
                        SynchronizedConsoleLog2("Sequence step ends", d.logstream);
                        break;
                }
                d.tab = tab;
            }
            /// <summary>
            /// Returns the path the library supplies for an extracted ICC profile, after logging
            /// it, and returns null for an invalid ID. Unlike getString, a failing length or read
            /// call here throws through require_noErr.
            /// </summary>
            public static string iccSaveCB(TStringID currentPath, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                if (CStrings.PTB_IsValidStringID(currentPath))
                {
                    TSizeType strSize = new TSizeType();
                    require_noErr(CStrings.PTB_StringLength(currentPath, strSize));
                    StringBuilder outStr = new StringBuilder(Convert.ToInt32(strSize.size));
                    require_noErr(CStrings.PTB_StringGetAndRelease(currentPath, outStr, strSize));
                    SynchronizedConsoleLog2("Extracting ICC Profile: " + outStr, d.logstream);
                    return outStr.ToString();
                }
                return null;  // return NULL to break conversion to continue (with the same input file path) 
            }
            /// <summary>
            /// Logs each file produced by layer splitting, tagged "OCG" for layers and "OCCD" for
            /// groups. Any other layer type writes nothing.
            /// </summary>
            public static void splitLayersCB(TStringID idFile, TStringID idName, CLayers.PTB_ELayerType type, int page, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                switch (type)
                {
                    case CLayers.PTB_ELayerType.kPTB_LYTLayer:
                        d.logstream.WriteLine("OCG  " + getString(idName) + ", file: " + getString(idFile));
                        break;
                    case CLayers.PTB_ELayerType.kPTB_LYTGroup:
                        d.logstream.WriteLine("OCCD " + getString(idName) + ", file: " + getString(idFile));
                        break;
                    default:
                        break;
                }
            }
            /// <summary>
            /// Writes one "Created:" line per file produced by PDF splitting. The page number is
            /// not logged.
            /// </summary>
            public static void splitPDFCB(TStringID idFile, int page, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                d.logstream.WriteLine("Created: " + getString(idFile));
            }
            /// <summary>
            /// Same logging as splitPDFCB, for files saved as EPS.
            /// </summary>
            public static void saveasEPSCB(TStringID idFile, int page, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                d.logstream.WriteLine("Created: " + getString(idFile));
            }
            /// <summary>
            /// Same logging as splitPDFCB, for files saved as images.
            /// </summary>
            public static void saveAsImageCB(TStringID idFile, int page, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                d.logstream.WriteLine("Created: " + getString(idFile));
            }
            /// <summary>
            /// Logs the file the visualizer created, with no page information.
            /// </summary>
            public static void visualizerCB(TStringID idFile, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                d.logstream.WriteLine("Created: " + getString(idFile));
            }
            /// <summary>
            /// Decides whether a differences report is saved. A value of 0 logs "No Differences"
            /// and returns null. A nonzero value such as 3 logs "Differences: 3%" and returns
            /// destFile when it is non-empty, else null.
            /// </summary>
            public static string compareCB(double differences, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                if (differences == 0)
                {
                    SynchronizedConsoleLog2("No Differences", d.logstream);
                }
                else
                {
                    SynchronizedConsoleLog2(string.Format("Differences: {0}%", differences), d.logstream);
                    if (!string.IsNullOrEmpty(d.destFile))
                    {
                        SynchronizedConsoleLog2("Saving differences report file " + d.destFile, d.logstream);
                        return d.destFile;
                    }
                }
                return null;  // return NULL to break
            }
            /// <summary>
            /// Writes the certification status text and each profile and preflight detail to the
            /// file's log, one line each. A status outside the five listed leaves the status text
            /// empty.
            /// </summary>
            public static void pcertCB(PTB_EPCertStatus status, TStringID profile_name, TStringID profile_creator, TStringID profile_creator_version, TStringID profile_fingerprint, PTB_EPCertResults result, TStringID preflight_results_string, TStringID preflight_results_description, TStringID preflight_executed_date, IntPtr userData)
            {
                string statusStr = "";
                UserData d = UnMarshallUserData(userData);

                switch (status)
                {
                    case PTB_EPCertStatus.kPTB_PCSUnknown:
                        statusStr = "Signature validity is unknown, An error occurred while attempting to validate the signature.";
                        break;
                    case PTB_EPCertStatus.kPTB_PCSValidSignatureInvalidDoc:
                        statusStr = "Signature is valid. Document has been altered or corrupted since it was signed.";
                        break;
                    case PTB_EPCertStatus.kPTB_PCSValidSignatureValidDoc:
                        statusStr = "Signature is valid. Document has not been changed since this signature was applied.";
                        break;
                    case PTB_EPCertStatus.kPTB_PCSInvalidSignatureInvalidDoc:
                        statusStr = "Signature is invalid. Document has been altered or corrupted since it was signed.";
                        break;
                    case PTB_EPCertStatus.kPTB_PCSInvalidSignatureValidDoc:
                        statusStr = "Signature is invalid. Document has not been changed since this signature was applied.";
                        break;
                    default:
                        break;
                }
                d.logstream.WriteLine("Status: " + statusStr);
                d.logstream.WriteLine("Profile: " + getString(profile_name));
                d.logstream.WriteLine("Creator: " + getString(profile_creator));
                d.logstream.WriteLine("Creator version: " + getString(profile_creator_version));
                d.logstream.WriteLine("Fingerprint: " + getString(profile_fingerprint));
                d.logstream.WriteLine("Result: " + getString(preflight_results_string));
                d.logstream.WriteLine("Result (Description): " + getString(preflight_results_description));
                d.logstream.WriteLine("Executed: " + getString(preflight_executed_date));
            }
            /// <summary>
            /// Converts progress to a whole percentage with integer division and logs it only when
            /// it is greater than lastval. For example, max 200 and current 37 give 37*100/200 =
            /// 18, which is logged if lastval is below 18.
            /// </summary>
            public static bool progressCB(UInt32 max, UInt32 current, PTB_EPreflightPart part, TStringID idStr, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                UInt32 val = current * 100 / max;
                if (d.lastval < val)
                {
                    d.logstream.WriteLine(string.Format(d.tab + "{0}%", val));
                    d.lastval = val;
                }
                return true;  // continue
            }
            /// <summary>
            /// Same percentage logic as the overload above, for calls that pass no preflight part
            /// or label.
            /// </summary>
            public static bool progressCB(UInt32 max, UInt32 current, IntPtr userData)
            {
                UserData d = UnMarshallUserData(userData);
                UInt32 val = current * 100 / max;
                if (d.lastval < val)
                {
                    d.logstream.WriteLine(string.Format(d.tab + "{0}%", val));
                    d.lastval = val;
                }
                return true;  // continue
            }
            #endregion pdfEngine Callbacks



            /// <summary>
            /// Checks or converts one file, then writes the requested reports from the result ID.
            /// It returns the last library code seen: that of the check or conversion, or that of
            /// the last report attempted.
            /// </summary>
            static PTB_EError doProcessFile(string file, string xmlfile, string htmlfile, string mhtfile, string saveasfile, CommonConfig cfg, UserData userData)
            {
                SynchronizedConsoleLog2("PDF : " + file, userData.logstream);
                if (string.IsNullOrEmpty(saveasfile))
                {
                    SynchronizedConsoleLog2("Checking " + file + " for PDFA compliance", userData.logstream);
                }
                else
                {
                    SynchronizedConsoleLog2(string.Format("Converting input {0} to PDFA (result is saved to {1})", file, saveasfile), userData.logstream);
                }

                // marshall the user data as void pointer
                IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(userData));
                // The block is freshly allocated, so false tells StructureToPtr not to free any
                // prior contents. The same pointer p is then passed as userData to every callback
                // below.
                Marshal.StructureToPtr(userData, p, false);  // do not release because of struct copy

                // prepare the PDF/A analysis result structure
                PTB_EError ret = PTB_EError.kPTB_noError;
                // hitProc and progressProc serve both modes. progressProc and p are also reused by
                // every report call.
                PTB_HitCB_Net hitProc = new PTB_HitCB_Net(hitCB);
                PTB_PreflightCB_Net progressProc = new PTB_PreflightCB_Net(progressCB);
                // Filled by the check or conversion call and read by the report calls. It is
                // released at the end whatever the outcome.
                TResultID idResult = new TResultID();
                if (string.IsNullOrEmpty(saveasfile))
                {
                    // just check PDF/A compliance
                    ret = PTB_CheckPDFA(file, cfg.version, hitProc, p, progressProc, p,
                        null, idResult, System.IntPtr.Zero);
                }
                else
                {
                    // Fixup and save callbacks are registered only for conversion. saveCB returns
                    // userData.destFile, which equals saveasfile here.
                    PTB_FixupCB_Net fixupProc = new PTB_FixupCB_Net(fixupCB);
                    PTB_SaveCB_Net saveProc = new PTB_SaveCB_Net(saveCB);

                    // convert the PDF to PDF/A
                    ret = PTB_ConvertPDFA(file, cfg.version, fixupProc, p, hitProc, p, progressProc, p,
                        saveProc, p, cfg.fontfolder, cfg.fontcachefolder, cfg.substitutefile, cfg.outputintentfile,
                        cfg.removexmpmetadata, true, null, null, null, null, null, true, 0, PTB_MAX_END_PAGE, null,
                        idResult, System.IntPtr.Zero);
                }
                // Writes nothing on success. Reports are produced only when the check or
                // conversion itself returned no error.
                SynchronizedErrorLog2(ret, userData.logstream);                     // log error
                // create report?
                if (ret == PTB_EError.kPTB_noError)
                {

                    // Each report is attempted on its own, so a failing XML report does not stop
                    // the HTML or MHT report. ret keeps only the code of the last report
                    // attempted.
                    if (!string.IsNullOrEmpty(xmlfile))
                    {
                        SynchronizedConsoleLog2("creating XML Report : " + xmlfile, userData.logstream);
                        ret = PTB_Report(idResult, xmlfile, PTB_EReportType.kPTB_RepTXML_Results, PTB_ETextLineEndings.kPTB_SRNCR, PTB_ETextEncoding.kPTB_ETNDocEncoding, Convert.ToUInt32(PTB_EResultParts.kPTB_RPPreflightResult), PTB_EResultDetails.kPTB_RPDetailedResult, null, progressProc, p, 0, PTB_MAX_END_PAGE, System.IntPtr.Zero);
                        SynchronizedErrorLog2(ret, userData.logstream);                     // log error
                    }
                    if (!string.IsNullOrEmpty(htmlfile))
                    {
                        SynchronizedConsoleLog2("creating HTML Report : " + htmlfile, userData.logstream);
                        ret = PTB_Report(idResult, htmlfile, PTB_EReportType.kPTB_RepHTML_Results, PTB_ETextLineEndings.kPTB_SRNCR, PTB_ETextEncoding.kPTB_ETNDocEncoding,
                            Convert.ToUInt32(PTB_EResultParts.kPTB_RPHTMLBody),
                            PTB_EResultDetails.kPTB_RPDetailedResult, null, progressProc, p, 0, PTB_MAX_END_PAGE, System.IntPtr.Zero);
                        SynchronizedErrorLog2(ret, userData.logstream);                     // log error
                    }
                    if (!string.IsNullOrEmpty(mhtfile))
                    {
                        SynchronizedConsoleLog2("creating MHT Report : " + mhtfile, userData.logstream);
                        // Uses the same HTML report type as the HTML file, but also requests the
                        // HTML head part by OR-ing the two part flags.
                        ret = PTB_Report(idResult, mhtfile, PTB_EReportType.kPTB_RepHTML_Results, PTB_ETextLineEndings.kPTB_SRNCR, PTB_ETextEncoding.kPTB_ETNDocEncoding,
                            Convert.ToUInt32(PTB_EResultParts.kPTB_RPHTMLBody) | Convert.ToUInt32(PTB_EResultParts.kPTB_RPHTMLHead),
                            PTB_EResultDetails.kPTB_RPDetailedResult, null, progressProc, p, 0, PTB_MAX_END_PAGE, System.IntPtr.Zero);
                        SynchronizedErrorLog2(ret, userData.logstream);                     // log error
                    }
                }

                // always release the analysis result struture
                PTB_PreflightRelease(idResult, IntPtr.Zero);

                // release the allocated memory and the string copies made by StructureToPtr
                Marshal.DestroyStructure(p, typeof(UserData));
                // Must come after DestroyStructure, which still reads the block to find the string
                // copies it releases.
                Marshal.FreeHGlobal(p);
                return ret;
            }

            /// <summary>
            /// Same message format as require_noErr, but logged to the console and the file instead
            /// of thrown. Success codes write nothing.
            /// </summary>
            private static void SynchronizedErrorLog2(PTB_EError ret, StreamWriter streamWriter)
            {
                if (ret != PTB_EError.kPTB_noError)
                {
                    string msg = "PTB_EError: 0x" + ret.ToString("X");
                    string errorString = getErrorString(ret);
                    if (!string.IsNullOrEmpty(errorString))
                    {
                        msg += " ( " + errorString + ")";
                    }
                    SynchronizedConsoleLog2(msg, streamWriter);
                }
            }

            /// <summary>
            /// Monitor.Enter and Exit inside try/finally hold consoleLog for the write and release
            /// it even if WriteLine throws. Every line is prefixed with the current thread's name.
            /// </summary>
            static void SynchronizedConsoleLog(string msg)
            {
                Monitor.Enter(consoleLog);
                try
                {
                    Console.WriteLine(Thread.CurrentThread.Name + " - " + msg);
                }
                finally
                {
                    Monitor.Exit(consoleLog);
                }
            }

            /// <summary>
            /// Only the console write is locked. The file write that follows is not locked and is
            /// skipped when the writer is null; each writer belongs to the worker processing that
            /// file.
            /// </summary>
            private static void SynchronizedConsoleLog2(string msg, StreamWriter streamWriter)
            {
                SynchronizedConsoleLog(msg);
                if (streamWriter != null)
                {
                    streamWriter.WriteLine(msg);
                }
            }
        }
    }
}
