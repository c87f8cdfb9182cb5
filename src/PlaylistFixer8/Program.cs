/*
 * Repairs VirtualDJ history and playlist .m3u files in place. It loads every database the reader
 * finds, then, for each line that looks like a drive path to a missing file, looks up songs by
 * file name and substitutes the stored path with the highest play count. Main runs the steps in a
 * fixed order, since the fix steps need the loaded databases and the collected file lists held in
 * static fields. Names with no match are shown in yellow and appended to a per-day log file in the
 * working directory.
 */
using DatabaseManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace PlaylistFixer8
{
    class Program
    {
        static List<FileInfo> _historyFiles;
        static List<FileInfo> _playlistFiles;
        static Dictionary<string, VirtualDJ_Database> _databases;
        static string _logfile;
        static string _logFilePath;
        static List<string> _filesNotFound;

        static void Main(string[] args)
        {
            // Must run first, since it creates the lists and sets the log path that later steps
            // write to.
            Initialize();

            try
            {
                Console.WriteLine(Constants._STARS);
                Console.WriteLine(Constants._APPNAME);
                Console.WriteLine(Constants._STARS + "\r\n");

                Console.WriteLine(Constants._READDB);
                ReadDatabases();

                Console.WriteLine(Constants._COLLHISTORY);
                CollectHistory();

                Console.WriteLine(Constants._FIXHISTORY);
                FixHistory();

                Console.WriteLine(Constants._COLLPLAYLIST);
                CollectPlaylists();

                Console.WriteLine(Constants._FIXPLAYLISTS);
                FixPlaylists();

                // The file may also come from an earlier run on the same day, since the name holds
                // only the date and logging appends.
                if (File.Exists(_logFilePath))
                {
                    Console.WriteLine(string.Format("\r\n{0}{1}", Constants._LOG_CREATED, _logFilePath));
                }
            }
            catch (Exception ex)
            {
                // Any exception from a step skips all later steps; it is printed in red, and the
                // program still waits for a key.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(ex);
                Console.ForegroundColor = ConsoleColor.Gray;
            }

            Console.WriteLine("\r\n\r\n" + Constants._DONE);

            Console.WriteLine("\r\n" + Constants._ANYKEY);
            Console.Read();
        }

        /// <summary>
        /// Appends each entry as a line and reports the log location; any write error is silently
        /// ignored.
        /// </summary>
        private static void WriteToLog(List<string> filesNotFound_)
        {
            try
            {
                using (TextWriter tw = new StreamWriter(_logFilePath, true))
                {
                    foreach (var item in filesNotFound_)
                    {
                        tw.WriteLine(item);
                    }
                }
                Console.WriteLine(string.Format("\r\n{0}{1}", Constants._LOG_CREATED, _logFilePath));
            }
            catch (Exception) { }
        }

        private static void WriteToLog(string aLine_)
        {
            try
            {
                using (TextWriter tw = new StreamWriter(_logFilePath, true))
                {
                    tw.WriteLine(aLine_);
                }
            }
            catch (Exception) { }
        }

        private static void Initialize()
        {
            _historyFiles = new List<FileInfo>();
            _playlistFiles = new List<FileInfo>();
            _filesNotFound = new List<string>();

            // The name holds the date as yyyyMMdd, so runs on the same day share one file.
            _logfile = "PlaylistFixer8_" + DateTime.Now.ToString("yyyyMMdd") + Constants._EXT_LOG;
            _logFilePath = Path.Combine(Directory.GetCurrentDirectory(), _logfile);
        }

        private static void ReadDatabases()
        {
            try
            {
                DatabaseReader dr = new DatabaseReader();
                _databases = dr.ReadAllDatabases();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void FixPlaylists()
        {
            try
            {
                foreach (var f in _playlistFiles)
                {
                    FixFile(f);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void CollectPlaylists()
        {
            try
            {
                // Searches all subfolders; if the playlists folder does not exist, the exception
                // reaches Main.
                foreach (string file in Directory.EnumerateFiles(Path.Combine(Settings.UserFolderPath, Settings.VdjFolderName, Constants._PLAYLISTFOLDER),
                    $"*.{Constants._EXT_M3U}", SearchOption.AllDirectories))
                {
                    FileInfo f = new FileInfo(file);
                    _playlistFiles.Add(f);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void FixHistory()
        {
            try
            {
                foreach (var f in _historyFiles)
                {
                    FixFile(f);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the file in place, replacing only lines that pass the path filter and name a
        /// file that does not exist; the file is written back even when no line changed.
        /// </summary>
        private static void FixFile(FileInfo file)
        {
            Console.WriteLine("Fixing: " + file.FullName);
            LogLine("\r\nFixing: " + file.FullName);

            var content = File.ReadAllLines(file.FullName);

            // Unanchored, so it matches any line with a letter followed by a colon anywhere, such
            // as D:\Music\a.mp3 but also #EXTVDJ:..., which the tag checks below drop.
            Regex rToMatch = new Regex(@"[A-Za-z]:(\w+)*?.*"); // THE BIG HEADACHE
            int lineNumber = 0;
            foreach (var line in content)
            {
                if (rToMatch.IsMatch(line) && //Does it look like a valid filepath?
                    !line.Contains("EXTVDJ") && !line.Contains("TIME") && //Ignore tags
                    !File.Exists(line)) //Does the filepath exist in reality?
                {
                    bool foundFromDb = false;
                    Int32 playedCount = 0;
                    // Every database is searched; a later database's match replaces an earlier one
                    // only if its play count is higher or blank, so best counts of 3, 5 and 2
                    // leave the path from the second database.
                    foreach (var db in _databases.Values)
                    {
                        // Matches on a substring of the file name, so a.mp3 also matches a stored
                        // path ending in banana.mp3; within one database the highest play count
                        // comes first.
                        var filteredSongsList = from x in db.Song
                                                where x.FilePath.Contains(Path.GetFileName(line))
                                                orderby ParsePlayCount(x.Infos.First().PlayCount) descending
                                                select x;
                        if (filteredSongsList.Any()) //At least 1 was found... Pick the first which has the HIGHEST PlayCount
                        {
                            // playedCount starts at 0, so a first match whose count is "0" is
                            // taken only when the count is blank, and is otherwise reported as not
                            // found.
                            if (playedCount < ParsePlayCount(filteredSongsList.First().Infos.First().PlayCount) || String.IsNullOrWhiteSpace(filteredSongsList.First().Infos.First().PlayCount))
                            {
                                content[lineNumber] = filteredSongsList.First().FilePath;
                                foundFromDb = true;
                                playedCount = ParsePlayCount(filteredSongsList.First().Infos.First().PlayCount);
                            }
                        }
                    }

                    if (!foundFromDb)
                    {
                        NotFound(Path.GetFileName(line));
                    }
                }
                lineNumber++;
            }

            File.WriteAllLines(file.FullName, content);
        }

        private static int ParsePlayCount(string playCount_)
        {
            int count;
            // Null, blank or non-numeric counts become 0.
            return int.TryParse(playCount_, out count) ? count : 0;
        }

        private static void NotFound(string filename_)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(Constants._NOTFOUND);
            Console.WriteLine(filename_);
            Console.ForegroundColor = ConsoleColor.Gray;
            LogLine(Constants._NOTFOUND + filename_);
        }

        private static void LogLine(string line_)
        {
            WriteToLog(line_);
        }

        private static void CollectHistory()
        {
            try
            {
                // A missing history folder throws here and, once the exception reaches Main, also
                // skips the playlist steps.
                var path = Path.Combine(Settings.UserFolderPath, Settings.VdjFolderName, Constants._HISTORYFOLDER);
                foreach (string file in Directory.EnumerateFiles(path, $"*.{Constants._EXT_M3U}", SearchOption.AllDirectories))
                {
                    FileInfo f = new FileInfo(file);
                    _historyFiles.Add(f);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
