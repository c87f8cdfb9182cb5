/*
 * Runs the built program as a child process, with HOME pointed at a temporary folder so that it
 * finds the Documents/VirtualDJ tree the test sets up. The first test checks that history and
 * playlist entries are rewritten to paths from the drive database and that unknown files are
 * logged. The second test checks that a missing VirtualDJ folder is reported but does not stop the
 * program. Run starts the process, feeds it a closed input stream and returns its trimmed output
 * lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PlaylistFixer8.Tests
{
    // Runs the built program as a user does; a database under /dev/shm is found as a drive's VirtualDJ database.
    public class ProgramTests
    {
        /// <summary>
        /// This fixed path is shared between runs, so each test that creates it deletes it in its
        /// finally block.
        /// </summary>
        const string _driveVdjFolder = "/dev/shm/VirtualDJ";

        [Fact]
        public void FixesHistoryAndPlaylistsFromTheDatabaseAndLogsWhatItCannotFind()
        {
            string home = Directory.CreateTempSubdirectory().FullName;
            string work = Directory.CreateTempSubdirectory().FullName;
            string vdj = Path.Combine(home, "Documents", "VirtualDJ");
            string history = Path.Combine(vdj, "history", "2026-12", "set.m3u");
            string playlist = Path.Combine(vdj, "playlists", "party.m3u");
            Directory.CreateDirectory(Path.GetDirectoryName(history));
            Directory.CreateDirectory(Path.GetDirectoryName(playlist));
            Directory.CreateDirectory(_driveVdjFolder);
            // Two entries share the file name Song.mp3 with play counts 2 and 7. The expected
            // output picks E:/High, the higher count. Other.mp3 has an empty PlayCount yet is
            // still used, being the only match.
            File.WriteAllText(Path.Combine(_driveVdjFolder, "database.xml"),
                "<VirtualDJ_Database Version=\"8\">" +
                "<Song FilePath=\"D:/Low/Song.mp3\"><Infos PlayCount=\"2\" /></Song>" +
                "<Song FilePath=\"E:/High/Song.mp3\"><Infos PlayCount=\"7\" /></Song>" +
                "<Song FilePath=\"F:/Blank/Other.mp3\"><Infos PlayCount=\"\" /></Song>" +
                "</VirtualDJ_Database>");
            File.WriteAllLines(history, new[] { "C:/Music/old/Song.mp3", "C:/Music/old/Other.mp3" });
            // The #EXTVDJ line ends in Song.mp3 but must stay unchanged, so only plain path lines
            // are rewritten.
            File.WriteAllLines(playlist, new[] { "#EXTVDJ:<title>x/Song.mp3", "C:/Music/old/Song.mp3", "C:/Music/old/Unknown.mp3" });
            try
            {
                string[] output = Run(home, work, out int exitCode);

                Assert.Equal(0, exitCode);
                Assert.Equal(new[] { "E:/High/Song.mp3", "F:/Blank/Other.mp3" }, File.ReadAllLines(history));
                // Unknown.mp3 has no database entry, so its line is kept as written.
                Assert.Equal(new[] { "#EXTVDJ:<title>x/Song.mp3", "E:/High/Song.mp3", "C:/Music/old/Unknown.mp3" }, File.ReadAllLines(playlist));
                // The log is written to the working directory, named with the current day in
                // yyyyMMdd form. This assumes the run does not cross midnight.
                string log = Path.Combine(work, "PlaylistFixer8_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                Assert.Equal(new[] { "CAN'T FIND FILE: Unknown.mp3" }, File.ReadAllLines(log).Where(l => l.StartsWith("CAN'T")));
                // The two closing lines are the last of the output; the final prompt returns
                // because input is already closed.
                Assert.Equal(new[] { "All done. Please see above for any errors", "Press any key to exit." }, output[^2..]);
            }
            finally
            {
                Directory.Delete(_driveVdjFolder, true);
                Directory.Delete(home, true);
                Directory.Delete(work, true);
            }
        }

        [Fact]
        public void MissingVirtualDJFolderIsReportedAndTheProgramStillEnds()
        {
            string home = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // The same folder serves as both home and working directory, and it has no
                // Documents/VirtualDJ inside.
                string[] output = Run(home, home, out int exitCode);

                Assert.Equal(0, exitCode);
                // The exception is printed to standard output by its type name rather than ending
                // the process.
                Assert.Contains(output, l => l.StartsWith("System.IO.DirectoryNotFoundException"));
                Assert.Contains("All done. Please see above for any errors", output);
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }

        static string[] Run(string home, string workingDirectory, out int exitCode)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "PlaylistFixer8.dll"));
            start.Environment["HOME"] = home;
            start.WorkingDirectory = workingDirectory;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Closing input lets the program's wait for a key return at once instead of
                // blocking the test.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot leave
                // both processes waiting on each other.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                // Trimming removes any carriage returns, and empty entries drop blank lines.
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
        }
    }
}
