/*
 * Kinds of file link: web site, email, phone, four document formats, or other.
 */
namespace Nortaren.ViewModels.Files
{
    public enum FileLinkType
    {
        WebSite,
        Email,
        Phone,
        FileDocx,
        FileXlsx,
        FilePptx,
        FilePdf,
        FileOther
    }
}
