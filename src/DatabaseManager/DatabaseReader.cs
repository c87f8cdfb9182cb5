/*
 * Loads VirtualDJ database XML files into VirtualDJ_Database objects with XmlSerializer, either
 * from one given path or from every database found on the connected drives. Each file is first
 * read directly. A file that fails to deserialize is copied to a temporary file with characters
 * outside the XML range removed, and read again from there. Results go into _databaseCollection,
 * keyed by source path, which each public entry point resets before reading, so a reader holds
 * only the results of its latest call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace DatabaseManager
{
    public class DatabaseReader
    {
        /// <summary>
        /// Filled by ReadingConnectedDrives at the start of each CollectDatabases call.
        /// </summary>
        DriveInfo[] _connectedDrives;
        /// <summary>
        /// Paths of database files found on disk; reset in ReadAllDatabases before CollectDatabases
        /// appends to it.
        /// </summary>
        ArrayList _databaseFilePaths;
        /// <summary>
        /// Shared result map from source path to parsed database; both public readers and
        /// CreateTempDatabaseToRead add to it.
        /// </summary>
        Dictionary<string, VirtualDJ_Database> _databaseCollection;

        /// <summary>
        /// Returns the database at the given path; if direct deserialization throws, the cleaned
        /// temporary copy is read instead, and any exception from that retry propagates.
        /// </summary>
        public VirtualDJ_Database ReadDatabase(string pathToDatabase)
        {
            _databaseCollection = new Dictionary<string, VirtualDJ_Database>();

            XmlReaderSettings settings = new XmlReaderSettings();
            // Lets the reader accept characters that are not legal in XML instead of rejecting
            // them while reading.
            settings.CheckCharacters = false;

            XmlSerializer serializer = new XmlSerializer(typeof(VirtualDJ_Database));
          
            try
            {
                VirtualDJ_Database database; 
                try
                {

                    using (XmlReader reader = XmlReader.Create(pathToDatabase, settings))
                    {
                        database = (VirtualDJ_Database)serializer.Deserialize(reader);
                    }
                }
                catch (Exception)
                {
                    CreateTempDatabaseToRead(pathToDatabase);
                    // The collection was emptied at the top of this method, so its first entry is
                    // the one the retry just added.
                    return _databaseCollection.First().Value;
                }
                return database;
            }
            catch (FileNotFoundException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds databases on all drives and returns them keyed by path; files that fail the direct
        /// read are retried after cleaning, and a failure in any retry ends the call with that
        /// exception.
        /// </summary>
        public Dictionary<string, VirtualDJ_Database> ReadAllDatabases()
        {
            _databaseFilePaths = new ArrayList();
            ArrayList malformattedXmlFilePaths = new ArrayList();
            _databaseCollection = new Dictionary<string, VirtualDJ_Database>();

            // Set inside the loop before the read, so the catch below records the path of the file
            // that failed.
            string pathToDatabase = "";
            try
            {
                CollectDatabases();
                foreach (var file in _databaseFilePaths)
                {
                    try
                    {
                        pathToDatabase = (string)file;

                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.CheckCharacters = false;

                        XmlSerializer serializer = new XmlSerializer(typeof(VirtualDJ_Database));
                        VirtualDJ_Database database;

                        using (XmlReader reader = XmlReader.Create(pathToDatabase, settings))
                        {
                            database = (VirtualDJ_Database)serializer.Deserialize(reader);
                        }
                        _databaseCollection.Add(pathToDatabase, database);
                    }
                    catch (Exception)
                    {
                        // Failed files are retried only after every file has had its direct read.
                        malformattedXmlFilePaths.Add(pathToDatabase);
                    }
                }

                foreach (var malformattedXmlFilePath in malformattedXmlFilePaths)
                {
                    try
                    {
                        CreateTempDatabaseToRead((string)malformattedXmlFilePath);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _databaseCollection;
        }

        private void ReadingConnectedDrives()
        {
            _connectedDrives = DriveInfo.GetDrives();
        }

        /// <summary>
        /// On the drive that holds the system folder the database is looked up under
        /// Settings.UserFolderPath; on every other drive it is looked up directly under the drive
        /// root.
        /// </summary>
        private void CollectDatabases()
        {
            ReadingConnectedDrives();

            foreach (DriveInfo d in _connectedDrives)
            {
                if (d.Name == Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)))
                {
                    string userDbPath = $"{Settings.UserFolderPath}{Path.DirectorySeparatorChar}{Settings.VdjFolderName}{Path.DirectorySeparatorChar}{Settings.VdjDBName}";
                    if (File.Exists(userDbPath))
                    {
                        _databaseFilePaths.Add(userDbPath);
                    }
                }
                else
                {
                    string tempDbPath = $"{d.Name}{Path.DirectorySeparatorChar}{Settings.VdjFolderName}{Path.DirectorySeparatorChar}{Settings.VdjDBName}";
                    if (File.Exists(tempDbPath))
                    {
                        _databaseFilePaths.Add($"{d.RootDirectory}{Path.DirectorySeparatorChar}{Settings.VdjFolderName}{Path.DirectorySeparatorChar}{Settings.VdjDBName}");
                    }
                }
            }
        }

        /// <summary>
        /// Strips characters outside the XML range from the file's text, writes the result to a
        /// fixed-name file in the temp folder, deserializes it and adds it under the original path.
        /// An earlier temp file of that name is deleted first; a failure deleting it afterwards is
        /// ignored.
        /// </summary>
        private void CreateTempDatabaseToRead(string currentDbToRead)
        {
            string tempFile = $"{Path.GetTempPath()}{Path.DirectorySeparatorChar}tempDatabase.xml";
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            string databaseText = File.ReadAllText(currentDbToRead);
            databaseText = CleanInvalidXmlChars(databaseText);

            File.WriteAllText(tempFile, databaseText);

            XmlReaderSettings settingsRead = new XmlReaderSettings();
            settingsRead.CheckCharacters = false;

            XmlSerializer serializerRead = new XmlSerializer(typeof(VirtualDJ_Database));
            using (XmlReader reader = XmlReader.Create(tempFile, settingsRead))
            {
                VirtualDJ_Database database = (VirtualDJ_Database)serializerRead.Deserialize(reader);
                // A path already in the collection keeps its existing entry.
                if (!_databaseCollection.ContainsKey(currentDbToRead))
                {
                    _databaseCollection.Add(currentDbToRead, database);
                }
            }

            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception)
                {
                }
            }
        }

        private static string CleanInvalidXmlChars(string text)
        {
            // Removes every character other than tab, line feed, carriage return and the ranges
            // U+0020–U+D7FF and U+E000–U+FFFD; surrogate code units U+D800–U+DFFF are kept too, so
            // a character above U+FFFF survives as its pair. A U+0001 or U+0008 control character,
            // for example, is removed.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]";
            return Regex.Replace(text, re, "");
        }
    }
}
