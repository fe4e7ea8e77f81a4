namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Physical media types and media families. The single types are cast from the engine's
    /// BurnAPIMediaType, so they share its values: 100s are CD, 200s DVD and 300s BD. The families
    /// never come from the engine: the 400s are what a wait for a disc accepts by family (the DVD
    /// groups, and AnyMedia, 403, for any disc), the 900s name CD, BD, DVD and data media.
    /// </summary>
    public enum MediaType
    {
        Unknown = 0,
        DiskTypeUnknown = Unknown,
        NoMedia = 1,
        NO_READY_DISC_NO_MEDIA = NoMedia,
        None = NoMedia,
        Generic = 2,
        DiskTypeUnknownMedia = Generic,
        DiskTypeUnsupported = 3,

        CD_ROM = 100,
        CDROM = CD_ROM,
        CD_RW = 101,
        CDRW = CD_RW,
        CdRwMedia = CD_RW,
        CD_R = 102,
        CDR = CD_R,
        DiskTypeUnknownCD = 199,

        DiskTypeDvdRom = 200,
        DiskTypeDvdplus = 201,
        DiskTypeDvdPlusRw = 202,
        DiskTypeDvdplusDl = 203,
        DiskTypeDvdminus = 204,
        DiskTypeDvdminusRw = 205,
        DiskTypeDvdminusDl = 206,
        DiskTypeDvdRam = 207,
        DiskTypeUnknownDVD = 299,

        DiskTypeBdRom = 300,
        DiskTypeBdR = 301,
        DiskTypeBdRe = 302,
        BDRE = DiskTypeBdRe,
        DiskTypeUnknownBD = 399,

        DVDMinus = 401,
        DVDPlus = 402,
        AnyMedia = 403,
        DVDDouble = 404,
        DVDDoubleMinus = 405,

        VirtualRewriteableDisc = 500,
        VirtualWriteableDisc = 501,
        VirtualDiscImage = 502,

        CD = 900,
        BD = 901,
        DVD = 902,
        DataMedia = 903
    }
}
