namespace Nortaren.Link
{
    public enum LinkType
    {
        /// <summary> сайт </summary>
        WebSite,
        /// <summary> почта </summary>
        Email,
        /// <summary> телефон </summary>
        Phone,
        /// <summary> файл Doc</summary>
        FileDoc,
        /// <summary> файл Docx</summary>
        FileDocx,
        /// <summary> файл Xls</summary>
        FileXls,
        /// <summary> файл Xlsx</summary>
        FileXlsx,
        /// <summary> файл Ppt</summary>
        FilePpt,
        /// <summary> файл Pptx</summary>
        FilePptx,
        /// <summary> файл Pdf</summary>
        FilePdf,
        /// <summary> файл mp4</summary>
        FileMp4,
        /// <summary> файл, для которого не обнаружено фильтров</summary>
        FileOther
    }
}
