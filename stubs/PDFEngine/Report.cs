// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): XML and HTML reports.
using System;

namespace ValdeVo.PDFEngine
{
    public static partial class CPreflight
    {
        public static CError.PTB_EError PTB_Report(TResultID idResult, string path, PTB_EReportType type, PTB_ETextLineEndings lineEndings,
            PTB_ETextEncoding encoding, UInt32 parts, PTB_EResultDetails details, string option, PTB_PreflightCB_Net progressCB, IntPtr progressData,
            UInt32 firstPage, UInt32 lastPage, IntPtr reserved)
        {
            throw new NotImplementedException("PTB_Report");
        }
    }
}
