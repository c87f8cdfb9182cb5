/*
 * Holds process-wide, changeable names and the base folder from which both the database reader and
 * the playlist fixer build VirtualDJ paths; a change affects every path built afterwards.
 */
using System;

namespace DatabaseManager
{
    public static class Settings
    {
        static string _vdjFolderName = "VirtualDJ";
        static string _vdjDBName = "database.xml";
        /// <summary>
        /// Defaults to the user's Personal (Documents) folder.
        /// </summary>
        static string _userFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);


        public static string VdjFolderName
        {
            get { return _vdjFolderName; }
            set { _vdjFolderName = value; }
        }

        public static string VdjDBName
        {
            get { return _vdjDBName; }
            set { _vdjDBName = value; }
        }
        public static string UserFolderPath
        {
            get { return _userFolderPath; }
            set { _userFolderPath = value; }
        }
    }
}
