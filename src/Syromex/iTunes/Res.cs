namespace Syromex.iTunes
{
    /// <summary>
    /// The node signatures that NodeHelper knows, and its trace file. A member's name does not spell
    /// its value: the values are the signatures that the library's collections use.
    /// </summary>
    internal static class Res
    {
        internal const string str_NodeHelper_LogFileName = "iTunesLibrary.log";
        internal const string str_NodeHelper_CK = " : ";

        // Containers.
        internal const string str_hohm = "hohm";
        internal const string str_hfmc = "hsdh";
        internal const string str_hiph = iTunesString.PLAYLISTNODE;
        internal const string str_hipc = iTunesString.PLAYLISTITEMNODE;
        internal const string str_hrcc = Constants.HohmSignatureString;
        internal const string str_hral = iTunesString.ALBUMNODE;
        internal const string str_hpop = iTunesString.ARTISTNODE;

        // Leaves: the item counters, and four kinds that no collection reads.
        internal const string str_hdsv = "mltm";
        internal const string str_hlac = "mlim";
        internal const string str_hibk = "maim";
        internal const string str_rhiph = "lphp";
        internal const string str_path = "path";
        internal const string str_hrgb = "hrgb";
        internal const string str_htgb = "htgb";
        internal const string str_hpgb = "hpgb";
    }
}
