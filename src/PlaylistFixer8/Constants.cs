/*
 * Defines the console messages, folder names and file extensions shared by the playlist fixer's
 * steps.
 */
namespace PlaylistFixer8
{
    class Constants
    {
        public const string _STARS = "***********************************************";
        public const string _APPNAME = "PlaylistFixer8 - by BeltaRix";
        public const string _COLLPLAYLIST = "Collecting playlists...";
        public const string _FIXPLAYLISTS = "Fixing playlist...";
        public const string _COLLHISTORY = "Collecting history...";
        public const string _FIXHISTORY = "Fixing history...";
        public const string _DONE = "All done. Please see above for any errors";
        public const string _ANYKEY = "Press any key to exit.";
        public const string _READDB = "Reading databases...";
        public const string _NOTFOUND = "CAN'T FIND FILE: ";
        public const string _LOG_CREATED = "A logfile was created at: ";

        public const string _HISTORYFOLDER = "history";
        public const string _PLAYLISTFOLDER = "playlists";
        /// <summary>
        /// The xml and m3u extensions carry no dot because callers prefix them with "*." for
        /// searches, while the log extension includes its dot because it is appended directly to
        /// the log file name.
        /// </summary>
        public const string _EXT_XML = "xml";
        public const string _EXT_M3U = "m3u";
        public const string _EXT_LOG = ".txt";
    }
}
