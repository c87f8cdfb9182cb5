/*
 * Tests the VirtualDJ database XML reader and writer on temporary files. The reader is checked on
 * a small sample database, on a file name containing a forbidden character, and on a missing path.
 * The writer is checked by reading its output back. Each test creates its input with
 * WriteTempFile, and the temporary files are left in place afterwards.
 */
using System;
using System.IO;
using DatabaseManager;
using Xunit;

namespace PlaylistFixer8.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// The first song fills every child element the tests check (Tags, Infos, Poi). The second
        /// song has only a path, so the reader must accept songs with no children.
        /// </summary>
        const string _database =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<VirtualDJ_Database Version=\"8.5\">\n" +
            " <Song FilePath=\"C:/Music/One.mp3\" FileSize=\"123\">\n" +
            "  <Tags Author=\"Artist\" Title=\"One\" />\n" +
            "  <Infos PlayCount=\"3\" />\n" +
            "  <Poi Pos=\"1.5\" Type=\"cue\" />\n" +
            " </Song>\n" +
            " <Song FilePath=\"C:/Music/Two.mp3\" />\n" +
            "</VirtualDJ_Database>\n";

        [Fact]
        public void ReadDatabaseReadsTheSongs()
        {
            VirtualDJ_Database database = new DatabaseReader().ReadDatabase(WriteTempFile(_database));

            Assert.Equal("8.5", database.Version);
            Assert.Equal(new[] { "C:/Music/One.mp3", "C:/Music/Two.mp3" }, Array.ConvertAll(database.Song, s => s.FilePath));
            // Attribute values come back as strings, and each child element is an array even when
            // only one is present.
            Assert.Equal("3", database.Song[0].Infos[0].PlayCount);
        }

        [Fact]
        public void ReadDatabaseCleansForbiddenCharactersAndThrowsForAMissingFile()
        {
            // The name holds a control character and a character outside the Basic Multilingual
            // Plane.
            string path = WriteTempFile("<VirtualDJ_Database><Song FilePath=\"C:/Bad\u0001Name\U0001F525.mp3\" /></VirtualDJ_Database>");
            DatabaseReader reader = new DatabaseReader();

            // Only the control character is removed; the surrogate pair for the emoji must survive
            // intact.
            Assert.Equal("C:/BadName\U0001F525.mp3", reader.ReadDatabase(path).Song[0].FilePath);
            Assert.Throws<FileNotFoundException>(() => reader.ReadDatabase(path + ".missing"));
        }

        [Fact]
        public void WriteDatabaseWritesWhatReadsBackTheSame()
        {
            DatabaseReader reader = new DatabaseReader();
            string path = Path.GetTempFileName();

            new DatabaseWriter().WriteDatabase(reader.ReadDatabase(WriteTempFile(_database)), path);
            VirtualDJ_Database database = reader.ReadDatabase(path);

            // The serializer must not emit namespace declarations, so the written file keeps the
            // plain root element.
            Assert.DoesNotContain("xmlns", File.ReadAllText(path));
            Assert.Equal("8.5", database.Version);
            Assert.Equal(2, database.Song.Length);
            VirtualDJ_DatabaseSong song = database.Song[0];
            // Comparing all fields as one array shows every mismatch in a single failure message.
            Assert.Equal(new[] { "C:/Music/One.mp3", "123", "Artist", "One", "3", "1.5", "cue" },
                new[] { song.FilePath, song.FileSize, song.Tags[0].Author, song.Tags[0].Title, song.Infos[0].PlayCount, song.Poi[0].Pos, song.Poi[0].Type });
        }

        static string WriteTempFile(string text)
        {
            // GetTempFileName already creates an empty file, so WriteAllText overwrites it.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }
    }
}
