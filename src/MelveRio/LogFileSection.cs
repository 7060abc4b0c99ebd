/*
 * Holds the sections that LogFile.Parse finds in an agent trace as a tree, where each section
 * records its start and end line indexes and the text fields taken from the lines in between.
 * Search walks the tree depth-first. getRadiaCatalog reads lines back through the parent LogFile's
 * Content, so it needs that content to have been read and not refreshed to a different length.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MelveRio
{
    public class LogFileSectionList : List<LogFileSection>
    {
        public LogFileSectionList() : base()
        {
        }
        /// <summary>
        /// Searches depth-first, checking a section before its subsections and them before the next
        /// sibling. Matching is case-insensitive against the trimmed Intention, and null means
        /// nothing matched.
        /// </summary>
        public LogFileSection getFirstSectionByIntention(string desiredIntention)
        {
            foreach (LogFileSection curSection in this)
            {
                if (curSection.Intention.Equals(desiredIntention, StringComparison.OrdinalIgnoreCase))
                {
                    return curSection;
                }
                else
                {
                    LogFileSection foundSection = curSection.SubSections.getFirstSectionByIntention(desiredIntention);
                    if (foundSection != null)
                    {
                        return foundSection;
                    }
                }
            }
            return null;
        }
    }
    /// <summary>
    /// This class holds information regarding the main sections of a log file (Radia Daemons).
    /// Once information has been populated within the various objects, it runs through several
    /// steps within the overall program to populate, gather, and discern more information (i.e.
    /// the RadiaLogCatalog() object, which contains this info).
    /// </summary>
    public class LogFileSection
    {
        /// <summary>
        /// Used only to read the parent's Content by line index.
        /// </summary>
        private readonly LogFile logFile;
        private int _Start;
        private int _End;
        private string _Rc = "";
        private string _Type = "";
        private string _PID = "";
        private string _Intent = "";
        private string _Args = "";
        private string _DateString = "";
        private string _zmgrhost = "";
        private string _internalExitCode = "";
        private string _exitStatus = "";
        /// <summary>
        /// Filled only by LogFile.OrderSectionList, and already nested when Parse finishes.
        /// </summary>
        public LogFileSectionList SubSections = new LogFileSectionList();

        /// <summary>
        /// End stays 0 until Parse finds the closing line.
        /// </summary>
        public LogFileSection(LogFile parent, string NewPID, int StartLine)
        {
            logFile = parent;
            _Start = StartLine;
            _End = 0;
            _PID = NewPID;
        }

        public string ZMGRHOST
        {
	        set
			{
				_zmgrhost = value;
			}
			get
			{
				return _zmgrhost;
			}
        }
        public string DateString
        {
            set
            {
                _DateString = value;
            }
            get
            {
                return (_DateString);
            }
        }
        public int Start
        {
	        get
			{
				return _Start;
			}        
        }
        public int End
        {
            set
            {
                _End = value;
            }
            get
            {
                return (_End);
            }
        }

        /// <summary>
        /// RC, Type, Intention and CmdLine come back trimmed, but ZMGRHOST, InternalExitCode and
        /// ExitStatus come back exactly as stored.
        /// </summary>
        public string RC
        {
            set
            {
                _Rc = value;
            }
            get
            {
                return (_Rc.Trim());
            }
        }
        public string Type
        {
            set
            {
                _Type = value;
            }
            get
            {
                return (_Type.Trim());
            }
        }
        public string Intention
        {
            set
            {
                _Intent = value;
            }
            get
            {
                return _Intent.Trim();
            }
        }
        public string InternalExitCode
        {
			set
			{
				_internalExitCode = value;
			}
			get
			{
				return _internalExitCode;
			}
        }
        public string ExitStatus
        {
			set
			{
				_exitStatus = value;
			}
			get
			{
				return _exitStatus;
			}
        }
        public string CmdLine
        {
            set
            {
                _Args = value;
            }
            get
            {
                return _Args.Trim();
            }
        }
        /// <summary>
        /// This function creates and populates a RadiaLogCatalog object that contains the service
        /// identifiers identified within the log file.
        /// </summary>
        /// <returns>Object: RadiaLogCatalog</returns>
        public RadiaLogCatalog getRadiaCatalog()
        {
	        Match curMatchObject;
            RadiaLogCatalog ret = new RadiaLogCatalog();
            // Start and End are both included. A section whose closing line was never found keeps
            // End 0, so for any Start above 0 the loop does not run and the catalog is empty.
            for (int i = Start; i <= End; i++)
            {
                if (logFile.Content[i].LogString.Contains("New Catalog:"))
                {
                    // Lazy groups stop at the first "]" after each label, so each entry takes
                    // three values from a single line.
                    curMatchObject = Regex.Match(logFile.Content[i].LogString, "New Catalog: Svc ID: \\[(.*?)\\], PID: \\[(.*?)\\], Name: \\[(.*?)\\]");
                    if (curMatchObject.Success)
					{
						ret.Add(curMatchObject.Groups[1].Value, curMatchObject.Groups[2].Value, curMatchObject.Groups[3].Value);
					}
                }
            }
	        return ret;
        }
    }
}
