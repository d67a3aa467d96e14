// Stand-in for the pdfEngine SDK, which can't be had here (see README.md): the types of the
// certification, progress and layer callbacks. Nothing in the program hands those callbacks on.
namespace ValdeVo.PDFEngine
{
    public static class CCertify
    {
        public enum PTB_EPCertStatus
        {
            kPTB_PCSUnknown,
            kPTB_PCSValidSignatureInvalidDoc, kPTB_PCSValidSignatureValidDoc,
            kPTB_PCSInvalidSignatureInvalidDoc, kPTB_PCSInvalidSignatureValidDoc,
        }
        public enum PTB_EPCertResults { }
    }

    public static class CProgress
    {
        public enum PTB_EPreflightPart { }
    }

    public static class CLayers
    {
        public enum PTB_ELayerType { kPTB_LYTLayer, kPTB_LYTGroup }
    }
}
