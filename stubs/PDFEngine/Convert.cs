// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): conversion to PDF/A.
using System;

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
            throw new NotImplementedException("PTB_ConvertPDFA");
        }
    }
}
