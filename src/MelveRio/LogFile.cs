/*
 * Reads a log file from disk and turns it into display-ready lines and, for agent traces, a tree
 * of sections. The constructor opens the path and identifies the type from the first line. Lines
 * only exist after ReadContent or RefreshLogFile, and until then Content is null. Each LogLine
 * picks its own colours and header flag when it is built, using the file type, and Parse then uses
 * those header flags to find where sections start and end. OrderSectionList nests the flat section
 * list by line range, and each LogFileSection later reads back through the parent's Content.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace MelveRio
{
    /// <summary>
    /// The kind of a file, decided by IDLogFile from its first line: unread, plain text, or an
    /// agent trace.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Zero-valued, so it is also the LineType of a LogLine made with the parameterless
        /// constructor.
        /// </summary>
        LF_NOID,
        LF_TEXT,
        LF_RADCLNT
    }
    public class LogLineList : List<LogLine>
    {
        public LogLineList() : base()
        {
        }
    }
    /// <summary>
    /// One line of a log, with colours and a header flag that ParseLine works out once, in the
    /// two-argument constructor; setting LogString or LineType later does not recompute them.
    /// </summary>
    public class LogLine
    {
        private string _LogString;
        private System.Drawing.Color _BackColor;
        private System.Drawing.Color _ForeColor;
        private bool _SectionHeader;
        private LogType _LineType;

        /// <summary>
        /// This subroutine colorizes log lines and marks section headers.
        /// </summary>
        private void ParseLine()
        {
            // Only trace lines get colours or a header flag; LF_NOID and LF_TEXT lines keep white
            // on black and are never headers.
            switch (_LineType)
            {
                case LogType.LF_NOID:
                    break;
                case LogType.LF_TEXT:
                    break;
                case LogType.LF_RADCLNT:
		            // The warning test runs first, so a line holding both "--?" and "--!" is
		            // yellow, not red.
		            if (_LogString.Contains("--?")) // WARNING
                    {
			            _BackColor = System.Drawing.Color.Yellow;
                    }
                    else if (_LogString.Contains("--!")) // ERROR
                    {
			            _BackColor = System.Drawing.Color.Red;
                    }
                    // These flags are what Parse walks: it turns every flagged line blue, then
                    // opens sections only on the BEGIN, started/Starting and Unix variants. The
                    // Pid rule matches both BEGIN and END lines, and the exit-code rule marks the
                    // closing lines of RADSKMAN and RADSVMAN runs.
                    if (_LogString.StartsWith("NVD000010I") && _LogString.Contains("-------- [Pid=")) // SECTION HEADER
                    {
                        _SectionHeader = true;
                    }
                    else if (_LogString.Contains("] started [RADSKMAN] on [") || _LogString.Contains("] started [RADSVMAN] on [")) // SECTION HEADER
                    {
                        _SectionHeader = true;
                    }
                    else if (_LogString.Contains("Starting [RADSKMAN] on [") || _LogString.Contains("Starting [RADSVMAN] on [")) // SECTION HEADER
                    {
                        _SectionHeader = true;
                    }
                    else if (_LogString.Contains("  RADSKMAN Exit code [") || _LogString.Contains("  RADSVMAN Terminating rc = [")) // SECTION HEADER
                    {
                        _SectionHeader = true;
                    }
                    else if (_LogString.StartsWith("NVD000501A") && _LogString.Contains("RADSKMAN ") && _LogString.Contains("Running OS: Unix")) // SECTION HEADER
                    {
                        SectionHeader = true;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// No ParseLine call here, so SectionHeader is false and the colours stay at their
        /// defaults.
        /// </summary>
        public LogLine()
        {
            _LogString = "";
            _BackColor = System.Drawing.Color.White;
            _ForeColor = System.Drawing.Color.Black;
        }
        /// <summary>
        /// ParseLine reads _LogString and _LineType and may overwrite _BackColor, so it has to run
        /// after all three are assigned.
        /// </summary>
        public LogLine(string LogLineMessage, LogType LogLineType)
        {
            _LogString = LogLineMessage;
            _LineType = LogLineType;
            _BackColor = System.Drawing.Color.White;
            _ForeColor = System.Drawing.Color.Black;
            ParseLine();
        }
        public LogType LineType
        {
            set
            {
                _LineType = value;
            }
            get
            {
                return (_LineType);
            }
        }
        public string LogString
        {
            set
            {
                _LogString = value;
            }
            get
            {
                return (_LogString);
            }
        }
        public System.Drawing.Color ForeColor
        {
            set
            {
                _ForeColor = value;
            }
            get
            {
                return (_ForeColor);
            }
        }
        public System.Drawing.Color BackColor
        {
            set
            {
                _BackColor = value;
            }
            get
            {
                return (_BackColor);
            }
        }
        public bool SectionHeader
        {
            set
            {
                _SectionHeader = value;
            }
            get
            {
                return (_SectionHeader);
            }
        }
        /// <summary>
        /// Length of the stored text, not of the shortened form from GetLogLineByType.
        /// </summary>
        public int LineLength
        {
            get
            {
                return (_LogString.Length);
            }
        }
        /// <summary>
        /// This function will "clean" a line of log output (for UI purposes mainly)
        /// by trimming out noise that is superfluous (thread ID marker, etc.)
        /// </summary>
        /// <returns>Cleaned log line</returns>
        public string GetLogLineByType(bool ShortView)
        {
	        // Only an LF_RADCLNT line asked for ShortView comes back changed; every other type and
	        // mode returns the stored text as is.
	        string parseBuf = "";
	        int spaceMarker1 = 0;
	        int spaceMarker2 = 0;
	
	        switch (_LineType)
	        {
		        case LogType.LF_NOID:
			        return _LogString;
		        case LogType.LF_RADCLNT:
                    if (ShortView)
                    {
                        // Drops the first 29 characters, removes the span from " / " up to the
                        // next "]", then removes five characters starting at the first " --". If
                        // the text after the first 29 characters is "[RADSKMAN / 1234] --?  msg",
                        // the first cut gives "[RADSKMAN] --?  msg" and the second gives
                        // "[RADSKMAN] msg". A line without " / " and a later "]" after the first 29
                        // characters is returned unchanged. One without " --" after the first cut
                        // keeps that cut, and one ending less than five characters after " --"
                        // loses all of them.
                        if (_LogString.Length > 30 && _LogString.Contains(" / ") && _LogString.Contains("]"))
                        {
                            parseBuf = _LogString.Substring(29);
                            spaceMarker1 = parseBuf.IndexOf(" / ");
                            spaceMarker2 = spaceMarker1 < 0 ? -1 : parseBuf.IndexOf("]", spaceMarker1);
                            if (spaceMarker2 < 0)
                            {
                                return _LogString;
                            }
                            parseBuf = parseBuf.Substring(0, spaceMarker1) + parseBuf.Substring(spaceMarker2);
                            spaceMarker1 = parseBuf.IndexOf(" --");
                            if (spaceMarker1 < 0)
                            {
                                return parseBuf;
                            }
                            spaceMarker2 = Math.Min(spaceMarker1 + 5, parseBuf.Length);
                            return parseBuf.Substring(0, spaceMarker1) + parseBuf.Substring(spaceMarker2);
                        }
				        else
				        {
					        return _LogString;
				        }
			        }
			        else
			        {
				        return _LogString;
			        }
		        case LogType.LF_TEXT:
			        return _LogString;
		        default:
			        return _LogString;
	        }
        }
    }
    public class LogFile
    {
        /// <summary>
        /// Null when the path given to OpenNewObject did not exist; every accessor that checks it
        /// then throws LogFileNotConnectedException.
        /// </summary>
        private System.IO.FileInfo _LogFileObject;
        private LogType _LogFileType;
        /// <summary>
        /// Null between opening a path and reading it, and replaced by an empty list when the read
        /// fails.
        /// </summary>
        private LogLineList _LogLineList;
        /// <summary>
        /// Top-level sections, with nested ones held in each section's SubSections.
        /// </summary>
        private LogFileSectionList _LogFileSections;

        /// <summary>
        /// This subroutine will read the header of the file to
        /// discern what type of file it is.
        /// </summary>
        private void IDLogFile()
        {
            string firstLine = "";
            try
            {
                // The share flags let the file be read while another process still has it open for
                // writing or deletion.
                using (FileStream fs = _LogFileObject.Open(FileMode.Open, FileAccess.Read, (FileShare.Read | FileShare.Write | FileShare.Delete)))
                {
                    using (StreamReader sr = new System.IO.StreamReader(fs))
                    {
                        firstLine = sr.ReadLine();
                    }
                }
            }
            catch
            {
                // Any failure to open or read the first line leaves the file unidentified instead
                // of raising an error.
                _LogFileType = LogType.LF_NOID;
                return;
            }
            // The length test comes first, so indexes 11, 27 and 38 are always in range. A
            // 60-character first line starting with "NVD" fails here and becomes LF_TEXT.
            if (firstLine.Length > 73 && firstLine.StartsWith("NVD") && firstLine[11].Equals('[') && firstLine[27].Equals(']') && firstLine[38].Equals('['))
			{
				_LogFileType = LogType.LF_RADCLNT;
				return;
	        }
	        _LogFileType = LogType.LF_TEXT;
        }
	    /// <summary>
	    /// This subroutine will open the new object, and check to see
		/// if it exists.
		/// </summary>
		private void OpenNewObject(string Path)
        {
	        // Content is null until the file is read again; the previous file's sections and type
	        // are dropped.
	        _LogLineList = null;
	        // Sections are reset to an empty list rather than null, so Sections is never null
	        // after a reopen.
	        _LogFileSections = new LogFileSectionList();
	        _LogFileType = LogType.LF_NOID;
	        _LogFileObject = new System.IO.FileInfo(Path);
	        if (!_LogFileObject.Exists)
	        {
		        // Clearing the object before throwing leaves this LogFile disconnected, so a
		        // failed Fullname assignment makes later accessors throw
		        // LogFileNotConnectedException.
		        _LogFileObject = null;
				throw new LogFileNotExistingException();
            }
	        // Files of two bytes or less are not identified and stay LF_NOID.
	        if (_LogFileObject.Length > 2)
	        {
		        IDLogFile();
	        }
        }
        /// <summary>
        /// Recursive function to build a hierarchical list within itself of LogFileSections.
        /// </summary>
        /// <param name="uList"></param>
        /// <returns>LogFileSectionList (ordered)</returns>
        private LogFileSectionList OrderSectionList(LogFileSectionList uList)
        {
	        LogFileSection parSection = null;
	        LogFileSection chiSection = null;
	
	        // Walks neighbouring pairs in line order and moves a section into the previous one
	        // when its range lies strictly inside. With A(0,100), B(5,20), C(30,40) and
	        // D(120,150), B is moved into A, then C is compared with A and moved too, and D stays,
	        // giving [A{B,C}, D]. A section with End still 0 lies inside any earlier closed
	        // section that starts before it.
	        for (int i = 0; i < uList.Count - 1; i++)
	        {
		        parSection = uList[i];
		        chiSection = uList[i+1];
		        // Both comparisons are strict, so sections that share a start or end line stay
		        // siblings.
		        if (parSection.End > chiSection.End && parSection.Start < chiSection.Start)
		        {
			        uList.RemoveAt(i+1);
			        parSection.SubSections.Add(chiSection);
			        // Stepping back makes the same parent face the section that slid into position
			        // i+1, so one parent absorbs every contained section that follows it.
			        i--;
		        }
	        }
	        // Direct children were gathered flat in line order, so each level is nested again by
	        // recursion.
	        foreach (LogFileSection curSection in uList)
	        {
                if (curSection.SubSections.Count > 0)
                {
                    curSection.SubSections = OrderSectionList(curSection.SubSections);
                }
            }
            return uList;
        }
        /// <summary>
        /// This function actually takes the RADCLNT trace log and parses out the 
        /// various daemons and sub-daemons into hierarchy for the program to use and interpret.
        /// </summary>
        private void Parse()
        {
            // Sections are added in the order of their header lines, so Start rises along the
            // list; OrderSectionList relies on that order.
            LogFileSectionList sectionList = new LogFileSectionList();
            LogFileSection section = null;
            int i = 0;
            try
            {
                for (i = 0; i < _LogLineList.Count; i++)
                {
                    if (_LogLineList[i].SectionHeader)
                    {
                        // Every header turns blue, including END and exit-code lines that open no
                        // section.
                        _LogLineList[i].ForeColor = System.Drawing.Color.Blue;
                        if (_LogLineList[i].LogString.Contains("] ----- BEGIN"))
                        {
                            // The pid is the text between "[Pid=" and the next "]". A header such
                            // as "[Pid=1234] ----- BEGIN C:\x\radconct.exe -----" gives pid "1234"
                            // and DaemonName "C:\x\radconct.exe" (between "----- BEGIN " and the
                            // last " -----").
                            int pStart = _LogLineList[i].LogString.IndexOf("[Pid=") + 5;
                            int sPos = _LogLineList[i].LogString.IndexOf("]", pStart);
                            if (pStart != -1 && sPos != -1 && pStart < sPos)
                            {
                                string pid = _LogLineList[i].LogString.Substring(pStart, sPos - pStart);
                                section = new LogFileSection(this, pid, i);
                                int DaemonNameStart = _LogLineList[i].LogString.IndexOf("----- BEGIN ") + 12;
                                int DaemonNameEnd = _LogLineList[i].LogString.LastIndexOf(" -----");
                                string DaemonName = _LogLineList[i].LogString.Substring(DaemonNameStart, DaemonNameEnd - DaemonNameStart);
                                if (DaemonName.Contains(@"/"))
                                {
                                    DaemonName = DaemonName.Substring(DaemonName.LastIndexOf(@"/") + 1);
                                    section.Type = DaemonName;
                                }
                                else
                                {
                                    // After the backslash cut, DaemonName is "radconct.exe" and
                                    // Type is "radconct". For a "/" path the name is kept whole,
                                    // with no ".exe" removed.
                                    DaemonName = DaemonName.Substring(DaemonName.LastIndexOf("\\") + 1);
                                    section.Type = DaemonName.Replace(".exe", "");
                                }
                                // Scanning starts on the BEGIN line itself, which is a header, so
                                // it reaches only the END test and the continue.
                                for (int j = i; j < _LogLineList.Count; j++)
                                {
                                    if (_LogLineList[j].SectionHeader)
                                    {
                                        // check for end of daemon section
                                        if (_LogLineList[j].LogString.Contains("[Pid=" + pid + "] ----- END") && _LogLineList[j].LogString.Contains(section.Type))
                                        {
                                            section.End = j;
                                            // The return code is the text from after "----- rc =
                                            // [" to the next "]", or to the line's end without one.
                                            int rcStart = _LogLineList[j].LogString.IndexOf("----- rc = [") + 12;
                                            int rcEnd = _LogLineList[j].LogString.IndexOf("]", rcStart);
                                            section.RC = rcEnd < 0 ? _LogLineList[j].LogString.Substring(rcStart)
                                                : _LogLineList[j].LogString.Substring(rcStart, rcEnd - rcStart);
                                            break;
                                        }
                                        // Other header lines inside the range, such as nested
                                        // daemons' BEGIN and END lines, are never searched for
                                        // fields.
                                        continue;
                                    }
                                    else if (DaemonName.Contains("radconct"))
                                    {
                                        // For radconct, until both Intention and CmdLine are set,
                                        // each line is tested only for these two and then skipped.
                                        // Lines before that point are never searched for ZMGRHOST
                                        // or exit codes. "Client Intention :" is 18 characters, so
                                        // Intention is the rest of the line.
                                        if (section.Intention.Length == 0 || section.CmdLine.Length == 0)
                                        {
                                            if (_LogLineList[j].LogString.Contains("Client Intention :"))
                                            {
                                                int cintStart = _LogLineList[j].LogString.IndexOf("Client Intention :") + 18;
                                                section.Intention = _LogLineList[j].LogString.Substring(cintStart);
                                            }
                                            else if (_LogLineList[j].LogString.Contains("Arguments ["))
                                            {
                                                // "Arguments [" is 11 characters and the offset is
                                                // 10, so CmdLine keeps the opening bracket and runs
                                                // to the line's end.
                                                int argStart = _LogLineList[j].LogString.IndexOf("Arguments [") + 10;
                                                section.CmdLine = _LogLineList[j].LogString.Substring(argStart);
                                            }
                                            continue;
                                        }
                                    }
                                    // The else-if chain searches each line only for the first of
                                    // ZMGRHOST, ExitStatus and InternalExitCode that is still
                                    // empty. They are therefore found in that order, and an
                                    // exit-status line that comes before ZMGRHOST is found is not
                                    // used.
                                    if (DaemonName.Contains("radconct") && section.ZMGRHOST.Length == 0)
                                    {
                                        // ZMGRHOST takes everything after "ZMGRHOST:" to the
                                        // line's end, untrimmed.
                                        Match curMatchObject = Regex.Match(_LogLineList[j].LogString, "ZMGRHOST:(.*)");
                                        if (curMatchObject.Success && curMatchObject.Groups.Count > 1)
                                        {
                                            section.ZMGRHOST = curMatchObject.Groups[1].Value;
                                        }
                                    }
                                    else if (DaemonName.Contains("radconct") && section.ExitStatus.Length == 0)
                                    {
                                        Match curMatchObject = Regex.Match(_LogLineList[j].LogString, "RADCONCT exit status \\[(.*?)\\]");
                                        if (curMatchObject.Success && curMatchObject.Groups.Count > 1)
                                        {
                                            section.ExitStatus = curMatchObject.Groups[1].Value;
                                        }
                                    }
                                    else if (DaemonName.Contains("radconct") && section.InternalExitCode.Length == 0)
                                    {
                                        Match curMatchObject = Regex.Match(_LogLineList[j].LogString, "RADCONCT Return Code \\[(.*?)\\]");
                                        if (curMatchObject.Success && curMatchObject.Groups.Count > 1)
                                        {
                                            section.InternalExitCode = curMatchObject.Groups[1].Value;
                                        }
                                    }
                                    else
                                    {
                                        // Reached for radpinit and RadWTS, and for radconct once
                                        // its three later fields are all set. For radpinit,
                                        // "Operation :" is 11 characters long, and the "CMD LINE
                                        // [" offset of 9 keeps the bracket.
                                        if (DaemonName.Contains("radpinit"))
                                        {
                                            if (section.Intention.Length == 0 || section.CmdLine.Length == 0)
                                            {
                                                if (_LogLineList[j].LogString.Contains("Operation :"))
                                                {
                                                    int cintStart = _LogLineList[j].LogString.IndexOf("Operation :") + 11;
                                                    section.Intention = _LogLineList[j].LogString.Substring(cintStart);
                                                }
                                                else if (_LogLineList[j].LogString.Contains("CMD LINE ["))
                                                {
                                                    int argStart = _LogLineList[j].LogString.IndexOf("CMD LINE [") + 9;
                                                    section.CmdLine = _LogLineList[j].LogString.Substring(argStart);
                                                }
                                                // As with radconct, a radpinit line is used only for
                                                // these two fields while either one is empty.
                                                continue;
                                            }
                                        }
                                        // Only Intention is set here, so CmdLine stays empty and
                                        // the test stays true for the whole range. "Setting Mode
                                        // to [APP_ENGINE]" gives "APP_ENGINE".
                                        if (DaemonName.Contains("RadWTS"))
                                        {
                                            if (section.Intention.Length == 0 || section.CmdLine.Length == 0)
                                            {
                                                if (_LogLineList[j].LogString.Contains("Setting Mode to ["))
                                                { //Radia 9 Workflow Server - Setting Mode to [APP_ENGINE]
                                                    const string mode = "Setting Mode to ";
                                                    int cintStart = _LogLineList[j].LogString.IndexOf(mode) + mode.Length;
                                                    section.Intention = _LogLineList[j].LogString.Substring(cintStart).Replace("[", "").Replace("]", "");
                                                }
                                            }
                                        }
                                    }
                                }
                                // Added even when no END line was found; End then stays 0.
                                sectionList.Add(section);
                            }
                        }
                        else if (_LogLineList[i].LogString.Contains("] started [RADSKMAN] on [") || _LogLineList[i].LogString.Contains("Starting [RADSKMAN] on ["))
                        {
                            // The pid is the text between "[RADSKMAN / " (12 characters) and the
                            // next "]".
                            int pStart = _LogLineList[i].LogString.IndexOf("[RADSKMAN / ") + 12;
                            int sPos = _LogLineList[i].LogString.IndexOf("]", pStart);
                            if (pStart != -1 && sPos != -1 && pStart < sPos)
                            {
                                string pid = _LogLineList[i].LogString.Substring(pStart, sPos - pStart);
                                section = new LogFileSection(this, pid, i);
                                // LastIndexOf plus 3 keeps the "[" of the last "on [", so
                                // DateString runs from that bracket to the line's end.
                                int DaemonDateStart = _LogLineList[i].LogString.LastIndexOf("on [") + 3;
                                section.Type = "radskman";
                                section.DateString = _LogLineList[i].LogString.Substring(DaemonDateStart);
                                for (int j = i; j < _LogLineList.Count; j++)
                                {
                                    // Any line carrying " / <pid>" and "  RADSKMAN Exit code ["
                                    // closes the run. That marker is 22 characters long, so RC is
                                    // the text from its end to the next "]", or to the line's end.
                                    if (_LogLineList[j].LogString.Contains(" / " + pid) && _LogLineList[j].LogString.Contains("  RADSKMAN Exit code ["))
                                    {
                                        section.End = j;
                                        int rcStart = _LogLineList[j].LogString.IndexOf("  RADSKMAN Exit code [") + 22;
                                        int rcEnd = _LogLineList[j].LogString.IndexOf("]", rcStart);
                                        section.RC = rcEnd < 0 ? _LogLineList[j].LogString.Substring(rcStart)
                                            : _LogLineList[j].LogString.Substring(rcStart, rcEnd - rcStart);
                                        break; // break out of this section
                                    }
                                    else if (section.CmdLine.Length == 0 && _LogLineList[j].LogString.Contains("CMD LINE ="))
                                    {
                                        int cmdStart = _LogLineList[j].LogString.IndexOf("CMD LINE =") + 11;
                                        section.CmdLine = _LogLineList[j].LogString.Substring(cmdStart);
                                    }
                                }
                                sectionList.Add(section);
                            }
                        }
                        else if (_LogLineList[i].LogString.Contains("] started [RADSVMAN] on [") || _LogLineList[i].LogString.Contains("Starting [RADSVMAN] on ["))
                        {
                            // Same scheme as RADSKMAN. The run closes on the first line carrying "
                            // / pid" and the 29-character "  RADSVMAN Terminating rc = [" marker.
                            int pStart = _LogLineList[i].LogString.IndexOf("[RADSVMAN / ") + 12;
                            int sPos = _LogLineList[i].LogString.IndexOf("]", pStart);
                            if (pStart != -1 && sPos != -1 && pStart < sPos)
                            {
                                string pid = _LogLineList[i].LogString.Substring(pStart, sPos - pStart);
                                section = new LogFileSection(this, pid, i);
                                int DaemonDateStart = _LogLineList[i].LogString.LastIndexOf("on [") + 3;
                                section.Type = "radsvman";
                                section.DateString = _LogLineList[i].LogString.Substring(DaemonDateStart);
                                for (int j = i; j < _LogLineList.Count; j++)
                                {
                                    if (_LogLineList[j].LogString.Contains(" / " + pid) && _LogLineList[j].LogString.Contains("  RADSVMAN Terminating rc = ["))
                                    {
                                        section.End = j;
                                        int rcStart = _LogLineList[j].LogString.IndexOf("  RADSVMAN Terminating rc = [") + 29;
                                        int rcEnd = _LogLineList[j].LogString.IndexOf("]", rcStart);
                                        section.RC = rcEnd < 0 ? _LogLineList[j].LogString.Substring(rcStart)
                                            : _LogLineList[j].LogString.Substring(rcStart, rcEnd - rcStart);
                                        break; // break out of this section
                                    }
                                    else if (section.CmdLine.Length == 0 && _LogLineList[j].LogString.Contains("Command line for RADSVMAN is ["))
                                    {
                                        // The marker with its trailing space is 29 characters, so
                                        // CmdLine starts at its "[".
                                        int cmdStart = _LogLineList[j].LogString.IndexOf("Command line for RADSVMAN is ") + 29;
                                        section.CmdLine = _LogLineList[j].LogString.Substring(cmdStart);
                                    }
                                }
                                sectionList.Add(section);
                            }
                        }
                        else if (_LogLineList[i].LogString.Contains("Running OS: Unix"))
                        {
                            // Header comes from ParseLine's NVD000501A rule. The pid is read from
                            // "[RADSKMAN / " as in the started case, but DateString is not taken
                            // from the header.
                            int pStart = _LogLineList[i].LogString.IndexOf("[RADSKMAN / ") + 12;
                            int sPos = _LogLineList[i].LogString.IndexOf("]", pStart);
                            if (pStart != -1 && sPos != -1 && pStart < sPos)
                            {
                                string pid = _LogLineList[i].LogString.Substring(pStart, sPos - pStart);
                                section = new LogFileSection(this, pid, i);
                                // This loop does not stop at the section's exit line, so the last
                                // "Closing log file on [" line from here to the file's end wins.
                                // The offset of 20 keeps its "[".
                                for (int j = i; j < _LogLineList.Count; j++)
                                {
                                    if (_LogLineList[j].LogString.Contains("Closing log file on ["))
                                    {
                                        section.DateString = _LogLineList[j].LogString.Substring(_LogLineList[j].LogString.IndexOf("Closing log file on [") + 20);
                                    }
                                }
                                section.Type = "radskman";
                                for (int j = i; j < _LogLineList.Count; j++)
                                {
                                    if (_LogLineList[j].LogString.Contains(" / " + pid) && _LogLineList[j].LogString.Contains("  RADSKMAN Exit code ["))
                                    {
                                        section.End = j;
                                        int rcStart = _LogLineList[j].LogString.IndexOf("  RADSKMAN Exit code [") + 22;
                                        int rcEnd = _LogLineList[j].LogString.IndexOf("]", rcStart);
                                        section.RC = rcEnd < 0 ? _LogLineList[j].LogString.Substring(rcStart)
                                            : _LogLineList[j].LogString.Substring(rcStart, rcEnd - rcStart);
                                        break; // break out of this section
                                    }
                                    else if (section.CmdLine.Length == 0 && _LogLineList[j].LogString.Contains("CMD LINE ="))
                                    {
                                        int cmdStart = _LogLineList[j].LogString.IndexOf("CMD LINE =") + 11;
                                        section.CmdLine = _LogLineList[j].LogString.Substring(cmdStart);
                                    }
                                }
                                sectionList.Add(section);
                            }
                        }
                    }
                }
                // Only reached when every header was handled without an exception.
                _LogFileSections = OrderSectionList(sectionList);
            }
            catch (Exception)
            {
                // Any exception drops every section found so far, but the lines already turned
                // blue stay blue.
                _LogFileSections = new LogFileSectionList();
            }
        }

        /// <summary>
        /// This subroutine will read the log file from the process. 
        /// </summary>
        private void ReadLogFile()
        {		
	        // Thrown outside the try below, so it is the only failure that reaches ReadContent.
	        if (_LogFileObject == null)
	        {
		        throw new LogFileNotConnectedException();
            }
            try
            {
                // A fresh list on each read, so a refresh does not append to the old lines.
                _LogLineList = new LogLineList();
                using (FileStream fs = _LogFileObject.Open(FileMode.Open, FileAccess.Read, (FileShare.Read | FileShare.Write | FileShare.Delete)))
                {
                    // Unlike IDLogFile, which lets StreamReader use its default encoding, this
                    // reader is given UTF-8 explicitly.
                    using (StreamReader sr = new System.IO.StreamReader(fs, System.Text.Encoding.UTF8))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Each line is tagged with the file type found at open time, which
                            // decides its colouring and header flag.
                            _LogLineList.Add(new LogLine(sr.ReadLine(), _LogFileType));
                        }
                        // Only traces are parsed. For other types Sections keeps its previous
                        // value, which is an empty list for a newly opened file.
                        if (_LogFileType == LogType.LF_RADCLNT)
                        {
                            Parse();
                        }
                    }
                }
            }
            catch
            {
                // An I/O or decoding failure leaves an empty Content, not null, and is not
                // reported to the caller.
                _LogLineList = new LogLineList();
            }
        }

        // Public Functions

        public LogFile(string LogPath)
        {
            // These are overwritten at once: OpenNewObject sets Content to null and Sections to a
            // new list. A missing path makes the constructor throw LogFileNotExistingException.
            _LogFileSections = new LogFileSectionList();
            _LogLineList = new LogLineList();
            OpenNewObject(LogPath);
        }
		public string LogFileModifyDateString
		{
			get
			{
				// Formatted with the current culture's date and time pattern.
				return Convert.ToString(_LogFileObject.LastWriteTime);
			}
		}
        /// <summary>
        /// This function returns the content of the log file after it has been read
        /// via the ReadContent() function.
        /// </summary>
        public LogLineList Content
        {
            get
            {
                // Null after construction or Fullname assignment, until ReadContent or
                // RefreshLogFile runs.
                return (_LogLineList);
            }
        }

        /// <summary>
        /// This function returns a boolean if the log file exists or not.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (_LogFileObject == null)
                {
                    throw new LogFileNotConnectedException();
                }
                // Reports the state held by this FileInfo object.
                return _LogFileObject.Exists;
            }
        }

        /// <summary>
        /// This function returns the full name of the log file.
        /// </summary>
        public string Fullname
        {
            get
            {
                if (_LogFileObject == null)
                {
                    throw new LogFileNotConnectedException();
                }
                return _LogFileObject.FullName;
            }
            set
            {
                // Reopens and re-identifies without reading. Content is null and Sections empty
                // until ReadContent or RefreshLogFile.
                OpenNewObject(value);
            }
        }

        /// <summary>
        /// This function returns the file name of the log file.
        /// </summary>
        public string Name
        {
            get
            {
                if (_LogFileObject == null)
                {
                    throw new LogFileNotConnectedException();
                }
                return _LogFileObject.Name;
            }
        }

        /// <summary>
        /// Empty for non-trace files, and for traces whose parsing threw.
        /// </summary>
        public LogFileSectionList Sections
        {
            get
            {
                return (_LogFileSections);
            }
        }

        /// <summary>
        /// This function returns the type of log file from the LogType Enumeration.
        /// </summary>
        public LogType Type
        {
            get
            {
                if (_LogFileObject == null)
                {
                    throw new LogFileNotConnectedException();
                }
                return _LogFileType;
            }
        }

        /// <summary>
        /// This function reads the contents of the log file into a list for use of the program.
        /// </summary>
        /// <returns></returns>
        public bool ReadContent()
        {
            // Returns false only when the file is not connected; a read that fails inside
            // ReadLogFile still returns true, with empty Content.
            try
            {
                ReadLogFile();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This subroutine refreshes the log content.
        /// </summary>
        public void RefreshLogFile()
        {
	        // If the file is not connected, the exception leaves Content null. For non-trace files
	        // Sections is not touched.
	        _LogLineList = null;
	        ReadLogFile();
        }
    }
}
