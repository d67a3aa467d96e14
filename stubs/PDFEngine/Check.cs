// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): PDF/A checking.
using System;

namespace ValdeVo.PDFEngine
{
    public static partial class CPreflight
    {
        public static CError.PTB_EError PTB_CheckPDFA(string path, PTB_EPDFAVersion level, PTB_HitCB_Net hitCB, IntPtr hitData,
            PTB_PreflightCB_Net progressCB, IntPtr progressData, string password, TResultID idResult, IntPtr reserved)
        {
            throw new NotImplementedException("PTB_CheckPDFA");
        }
    }
}
