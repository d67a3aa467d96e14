// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): the library, error
// and string calls that the program makes, with the ID types they pass.
using System;
using System.Collections.Generic;
using System.Text;

namespace ValdeVo.PDFEngine
{
    /// <summary>Holds one text until it is read with PTB_StringGetAndRelease.</summary>
    public class TStringID
    {
        internal string text;
    }

    public class TSizeType
    {
        public UInt64 size;
    }

    /// <summary>What one check or conversion found, kept until PTB_PreflightRelease.</summary>
    public class TResultID
    {
        internal string file;
        internal CPreflight.PTB_EPDFAVersion level;
        internal readonly List<THitID> hits = new List<THitID>();
        internal readonly List<string[]> fixups = new List<string[]>(); // name, status, reason
        internal string savedPath;
        internal bool converted;
    }

    public class THitID
    {
        internal string rule;
        internal CPreflight.PTB_PRCERuleCheckSeverity severity;
        internal UInt32 page;
    }

    public class TDynParamID
    {
        internal string name;
        internal string value;
    }

    public delegate CPreflight.PTB_EHitCBResult PTB_HitCB_Net(TResultID idResult, string ruleName, THitID idHit, CPreflight.PTB_PRCERuleCheckSeverity ruleSev, UInt32 pageNum, IntPtr userData);
    public delegate bool PTB_PreflightCB_Net(UInt32 max, UInt32 current, CProgress.PTB_EPreflightPart part, TStringID idStr, IntPtr userData);
    public delegate void PTB_FixupCB_Net(string fixupName, CPreflight.PTB_EFixupState state, TStringID idReason, IntPtr userData);
    public delegate string PTB_SaveCB_Net(TResultID idResult, CPreflight.PTB_ESaveAsReason reason, CPreflight.PTB_ESaveAsReasonPDFX reasonPDFX, CPreflight.PTB_EPDFXVersion versionPDFX, CPreflight.PTB_ESaveAsReasonPDFA reasonPDFA, CPreflight.PTB_EPDFAVersion versionPDFA, TStringID idCurrentPath, IntPtr userData);

    public static class CLib
    {
        public class TVersion
        {
            public int pdfEngineVersion;
            public int apiVersion;
            public int buildNumber;
            public bool x64;
            public bool threadSafe;
        }

        /// <summary>The stand-in's own version; it keeps no shared state, so it is thread safe.</summary>
        public static CError.PTB_EError PTB_LibAPIGetVersion(TVersion version)
        {
            version.pdfEngineVersion = 1;
            version.apiVersion = 0;
            version.buildNumber = 1;
            version.x64 = Environment.Is64BitProcess;
            version.threadSafe = true;
            return CError.PTB_EError.kPTB_noError;
        }

        /// <summary>
        /// The keycode is a licence. The stand-in can validate none, so it refuses every keycode.
        /// </summary>
        public static CError.PTB_EError PTB_LibInit(string keycode, string resourceFolder, string tempFolder, string lang)
        {
            return CError.PTB_EError.kPTB_keycodeNotAccepted;
        }

        public static CError.PTB_EError PTB_LibRelease()
        {
            // The body does nothing and reports success, while the real release call frees the
            // library after a successful PTB_LibInit; here no init ever succeeds, so there is
            // nothing to free.
            return CError.PTB_EError.kPTB_noError;
        }
    }

    public static class CError
    {
        public enum PTB_EError
        {
            kPTB_noError = 0,
            kPTB_keycodeNotAccepted = 0x101,
            kPTB_readError = 0x102,
            kPTB_notAPDF = 0x103,
            kPTB_conversionFailed = 0x104,
            kPTB_writeError = 0x105,
        }

        public static PTB_EError PTB_GetErrorMessage(PTB_EError err, TStringID idString)
        {
            switch (err)
            {
                case PTB_EError.kPTB_noError: idString.text = "no error"; break;
                case PTB_EError.kPTB_keycodeNotAccepted: idString.text = "the keycode is not accepted: this pdfEngine stand-in validates no keycode"; break;
                case PTB_EError.kPTB_readError: idString.text = "the file can't be read"; break;
                case PTB_EError.kPTB_notAPDF: idString.text = "the file is not a PDF"; break;
                case PTB_EError.kPTB_conversionFailed: idString.text = "the conversion failed: a fixup failed"; break;
                case PTB_EError.kPTB_writeError: idString.text = "the file can't be written"; break;
            }
            return PTB_EError.kPTB_noError;
        }
    }

    public static class CStrings
    {
        public static bool PTB_IsValidStringID(TStringID idString)
        {
            return idString != null && idString.text != null;
        }

        /// <summary>The text's length plus one; an empty ID counts as an empty text.</summary>
        public static CError.PTB_EError PTB_StringLength(TStringID idString, TSizeType size)
        {
            size.size = (UInt64)((idString.text ?? "").Length + 1);
            return CError.PTB_EError.kPTB_noError;
        }

        public static CError.PTB_EError PTB_StringGetAndRelease(TStringID idString, StringBuilder outStr, TSizeType size)
        {
            outStr.Append(idString.text);
            idString.text = null;
            return CError.PTB_EError.kPTB_noError;
        }
    }
}
