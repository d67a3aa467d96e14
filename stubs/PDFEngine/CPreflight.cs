// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): the preflight
// declarations that the program uses. Checking, converting and reports are in the files beside it.
using System;

namespace ValdeVo.PDFEngine
{
    public static partial class CPreflight
    {
        public const UInt32 PTB_MAX_END_PAGE = UInt32.MaxValue;

        public enum PTB_EPDFAVersion
        {
            PTB_EPDFAVersion__1a, PTB_EPDFAVersion__1b,
            PTB_EPDFAVersion__2a, PTB_EPDFAVersion__2b, PTB_EPDFAVersion__2u,
            PTB_EPDFAVersion__3a, PTB_EPDFAVersion__3b, PTB_EPDFAVersion__3u,
        }
        public enum PTB_PRCEDataType { kPTB_PRCDPName, kPTB_PRCDPValue }
        public enum PTB_EFixupState { kPTB_FXSSuccess, kPTB_FXSFailure, kPTB_FXSAllDone }
        public enum PTB_EHitCBResult { kPTB_HitResultContinue, kPTB_HitResultHalt }
        public enum PTB_PRCERuleCheckSeverity { kPTB_PRCIR_Info, kPTB_PRCIR_Warning, kPTB_PRCIR_Error }
        public enum PTB_ESaveAsReason { }
        public enum PTB_ESaveAsReasonPDFX { }
        public enum PTB_EPDFXVersion { }
        public enum PTB_ESaveAsReasonPDFA { }
        public enum PTB_ESequenceReason { kPTB_SQR_ReportSave, kPTB_SQR_ActionSave }
        public enum PTB_ESequenceState
        {
            kPTB_SQSBegin, kPTB_SQSNone, kPTB_SQSInfo, kPTB_SQSWarning, kPTB_SQSError,
            kPTB_SQSSuccess, kPTB_SQSFailure, kPTB_SQSEnd,
        }
        public enum PTB_EReportType { kPTB_RepTXML_Results, kPTB_RepHTML_Results }
        public enum PTB_ETextLineEndings { kPTB_SRNCR }
        public enum PTB_ETextEncoding { kPTB_ETNDocEncoding }
        [Flags]
        public enum PTB_EResultParts { kPTB_RPPreflightResult = 1, kPTB_RPHTMLHead = 2, kPTB_RPHTMLBody = 4 }
        public enum PTB_EResultDetails { kPTB_RPDetailedResult }

        public static CError.PTB_EError PTB_PRCGetDynParamData(TDynParamID idParam, PTB_PRCEDataType type, TStringID idString)
        {
            idString.text = type == PTB_PRCEDataType.kPTB_PRCDPName ? idParam.name : idParam.value;
            return CError.PTB_EError.kPTB_noError;
        }

        public static CError.PTB_EError PTB_PRCSetDynParamValueString(TDynParamID idParam, string value)
        {
            idParam.value = value;
            return CError.PTB_EError.kPTB_noError;
        }

        public static CError.PTB_EError PTB_PreflightRelease(TResultID idResult, IntPtr reserved)
        {
            idResult.file = null;
            idResult.hits.Clear();
            idResult.fixups.Clear();
            idResult.savedPath = null;
            idResult.converted = false;
            return CError.PTB_EError.kPTB_noError;
        }
    }
}
