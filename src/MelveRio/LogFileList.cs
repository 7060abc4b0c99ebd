using System.Collections.Generic;
using System.IO;

namespace MelveRio
{
    public class LogFileList : List<LogFile>
    {
        private string _BaseDir;
        public static LogFileList GetLogFilesFromDirectory(string logDirectory)
        {
            /* Create the LogFileList object */
            LogFileList retList = null;
            LogFile curLgObject = null;
            retList = new LogFileList();
            retList.BaseDir = logDirectory;
            /* Populate the directory object with the files built into the log file list object */
            DirectoryInfo directory = new DirectoryInfo(logDirectory);
            // Takes every file in the top folder only, whatever its extension. Each file is
            // identified but not read. A file that disappears after listing makes LogFile throw
            // LogFileNotExistingException out of this method.
            foreach (FileInfo curInfo in directory.GetFiles("*.*", SearchOption.TopDirectoryOnly))
            {
                curLgObject = new LogFile(curInfo.FullName);
                retList.Add(curLgObject);
            }
            return retList;
        }

        public LogFileList() : base()
        {
            _BaseDir = "";
        }
        /// <summary>
        /// The base directory of where the log files are stored.
        /// </summary>
        public string BaseDir
        {
            set
            {
                _BaseDir = value;
            }
            get
            {
                return (_BaseDir);
            }
        }
    }
}
