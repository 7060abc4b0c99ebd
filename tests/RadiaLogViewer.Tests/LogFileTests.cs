/*
 * Checks how LogFile reads a file. It covers the type decided by the first line, per-line colours,
 * header flags and shortened text, the nested runs found as sections with their fields, the
 * catalog built from a run's lines, and the folder listing. DataDir and ReadTrace are shared with
 * the viewer tests. WriteAndRead builds small traces in a temporary file from lines made by
 * Header, so that nesting and type rules can be checked without fixture files.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using MelveRio;
using NUnit.Framework;

namespace RadiaLogViewer.Tests
{
    [TestFixture]
    public class LogFileTests
    {
        /// <summary>
        /// Resolved from the NUnit test directory, so the data is found wherever the runner places
        /// the built tests.
        /// </summary>
        internal static string DataDir
        {
            get { return Path.Combine(TestContext.CurrentContext.TestDirectory, "TestData"); }
        }

        /// <summary>
        /// Returns connect.log already read; the section, catalog and viewer tests all count lines
        /// against this trace.
        /// </summary>
        internal static LogFile ReadTrace()
        {
            LogFile lf = new LogFile(Path.Combine(DataDir, "connect.log"));
            lf.ReadContent();
            return lf;
        }

        [Test]
        public void TraceFileIsIdentifiedColouredAndShortened()
        {
            LogFile lf = ReadTrace();

            Assert.That(lf.Type, Is.EqualTo(LogType.LF_RADCLNT));
            // Twenty-three lines; viewer tests that append to a copy expect 24, 25 or 26 on top of
            // this count.
            Assert.That(lf.Content.Count, Is.EqualTo(23));
            Assert.That(lf.Content[1].BackColor, Is.EqualTo(Color.White));
            Assert.That(lf.Content[11].BackColor, Is.EqualTo(Color.Yellow));
            Assert.That(lf.Content[12].BackColor, Is.EqualTo(Color.Red));
            // These indexes include the first and last lines of the runs checked in
            // SectionsAreParsedAndNested, 0-13, 2-7 and 14-22, each drawn blue as a header.
            Assert.That(new[] { 0, 2, 7, 13, 14, 16, 21, 22 }.All(i => lf.Content[i].SectionHeader && lf.Content[i].ForeColor == Color.Blue));
            Assert.That(lf.Content[1].SectionHeader, Is.False);
            Assert.That(lf.Content[11].GetLogLineByType(true), Is.EqualTo("00000001 [RADSKMAN] Service [Web Browser] waits for a reboot"));
            Assert.That(lf.Content[11].GetLogLineByType(false), Is.EqualTo(lf.Content[11].LogString));
            // From "NVD000020I [stamp] 00000001 [RADSKMAN / 1234]" the short form keeps "00000001
            // [RADSKMAN]": the message id, the stamp and " / 1234" are all dropped.
            Assert.That(new LogLine("NVD000020I [20261215 100000] 00000001 [RADSKMAN / 1234]", LogType.LF_RADCLNT).GetLogLineByType(true), Is.EqualTo("00000001 [RADSKMAN]"));
            // A trailing "--" with nothing after it adds nothing to the short form.
            Assert.That(new LogLine("NVD000020I [20261215 100000] 00000001 [RADSKMAN / 1234] --", LogType.LF_RADCLNT).GetLogLineByType(true), Is.EqualTo("00000001 [RADSKMAN]"));
            // With no bracketed daemon-and-pid part the line comes back unchanged, even though the
            // stamp holds a slash.
            Assert.That(new LogLine("NVD000020I [20261215 / 1000] 00000001 message", LogType.LF_RADCLNT).GetLogLineByType(true), Is.EqualTo("NVD000020I [20261215 / 1000] 00000001 message"));
        }

        [Test]
        public void PlainTextFileIsShownAsIs()
        {
            LogFile lf = new LogFile(Path.Combine(DataDir, "install.txt.bak"));
            lf.ReadContent();

            Assert.That(lf.Type, Is.EqualTo(LogType.LF_TEXT));
            Assert.That(lf.Content[0].BackColor, Is.EqualTo(Color.White));
            // The short form of a plain text line is the line itself, "--!" included.
            Assert.That(lf.Content[0].GetLogLineByType(true), Is.EqualTo("Plain text notes, --! not coloured here"));
            Assert.That(lf.Sections, Is.Empty);
        }

        [Test]
        public void SectionsAreParsedAndNested()
        {
            LogFileSectionList sections = ReadTrace().Sections;

            Assert.That(sections.Count, Is.EqualTo(2));
            LogFileSection first = sections[0];
            // RC is kept as the string found in the END line's rc brackets, and End is the index
            // of that END header itself.
            Assert.That(new object[] { first.Type, first.Start, first.End, first.RC }, Is.EqualTo(new object[] { "radskman", 0, 13, "859" }));
            LogFileSection connect = first.SubSections.Single();
            // The sub-run's fields are read from lines inside it: intention, command line, manager
            // host and exit status.
            Assert.That(new object[] { connect.Type, connect.Start, connect.End, connect.RC, connect.Intention, connect.CmdLine, connect.ZMGRHOST, connect.ExitStatus },
                Is.EqualTo(new object[] { "radconct", 2, 7, "0", "Catalog Resolution", "[context=m,sname=Apps,dname=SOFTWARE]", "mgrhost", "0" }));

            LogFileSection second = sections[1];
            Assert.That(new object[] { second.Type, second.Start, second.End, second.RC, second.DateString, second.CmdLine },
                Is.EqualTo(new object[] { "radskman", 14, 22, "0", "[Tue Dec 15 11:00:00 2026]", "context=u,sname=Desktop" }));
            // ExitStatus comes from the sub-run's own lines, so it can differ from its RC; the
            // viewer tests show an RC of 0 for this same sub-run.
            Assert.That(second.SubSections.Single().ExitStatus, Is.EqualTo("812"));
        }

        [Test]
        public void FirstSectionByIntentionSearchesSubsectionsIgnoringCase()
        {
            LogFileSectionList sections = ReadTrace().Sections;

            // A lower-case query still finds the nested "Catalog Resolution" run, so the search
            // ignores case and looks below the top level.
            Assert.That(sections.getFirstSectionByIntention("catalog resolution"), Is.SameAs(sections[0].SubSections[0]));
            Assert.That(sections[1].SubSections.getFirstSectionByIntention("Catalog Resolution").ExitStatus, Is.EqualTo("812"));
            // No match gives null rather than an exception.
            Assert.That(sections.getFirstSectionByIntention("Bootstrap"), Is.Null);
        }

        [Test]
        public void CatalogIsReadFromTheRunsLines()
        {
            LogFileSectionList sections = ReadTrace().Sections;
            RadiaLogCatalog catalog = sections[0].getRadiaCatalog();

            // Entries keep the order of their lines. FONTS carries OFFICE as its PID, which is
            // what puts it under OFFICE in the hierarchical list below.
            Assert.That(catalog.RawList.Select(c => c.SVCID + "/" + c.PID + "/" + c.Name),
                Is.EqualTo(new[] { "OFFICE/000000000000/Office Suite", "FONTS/OFFICE/Office Fonts", "BROWSER/000000000000/Web Browser" }));
            // Only entries not claimed as slaves stay at the top level, so FONTS drops out here.
            Assert.That(catalog.HierarchicalList.Select(c => c.SVCID), Is.EqualTo(new[] { "OFFICE", "BROWSER" }));
            Assert.That(catalog.HierarchicalList[0].SlaveServices.Select(c => c.Name), Is.EqualTo(new[] { "Office Fonts" }));
            Assert.That(catalog.HierarchicalList[1].SlaveServices, Is.Empty);
            // The second run has no catalog lines of its own, so it gets an empty list rather than
            // null.
            Assert.That(sections[1].getRadiaCatalog().RawList, Is.Empty);
        }

        [Test]
        public void GetLogFilesFromDirectoryTakesEveryFile()
        {
            LogFileList list = LogFileList.GetLogFilesFromDirectory(DataDir);

            Assert.That(list.BaseDir, Is.EqualTo(DataDir));
            // ignored.txt is listed too; the viewer tests show that only .log and .bak files reach
            // the file tree.
            Assert.That(list.Select(f => f.Name).OrderBy(n => n), Is.EqualTo(new[] { "connect.log", "ignored.txt", "install.txt.bak" }));
        }

        private static string Header(int pid, string daemon, string mark)
        {
            // Builds a line of the shape the reader takes as a BEGIN or END header. Only END lines
            // get " rc = [0]", so every generated run ends with RC "0".
            return "NVD000010I [20261215 100000] 00000001 [" + daemon.ToUpper() + " / " + pid + "] --I  -------- [Pid=" + pid + "] ----- " + mark + " C:\\Agent\\" + daemon + ".exe -----" + (mark == "END" ? " rc = [0]" : "");
        }

        private static LogFile WriteAndRead(params string[] lines)
        {
            // A random name in the temp folder keeps runs apart. The file is deleted right after
            // ReadContent, so callers use only what was read.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            File.WriteAllLines(path, lines);
            LogFile lf = new LogFile(path);
            lf.ReadContent();
            File.Delete(path);
            return lf;
        }

        [Test]
        public void OnlyATraceShapedFirstLineMakesATrace()
        {
            // A first line with the right prefix that is too short is still plain text.
            Assert.That(WriteAndRead("NVD000010I [20261215 100000] short").Type, Is.EqualTo(LogType.LF_TEXT));
            // Changing only the message prefix of an otherwise full header is enough to fall back
            // to plain text.
            Assert.That(WriteAndRead(Header(1, "radskman", "BEGIN").Replace("NVD", "ABC")).Type, Is.EqualTo(LogType.LF_TEXT));
            // The constructor throws for a missing path, before ReadContent is ever called.
            Assert.Throws<LogFileNotExistingException>(() => new LogFile(Path.Combine(DataDir, "missing.log")));
        }

        [Test]
        public void RunsNestInsideEveryRunThatEnclosesThem()
        {
            LogFileSectionList sections = WriteAndRead(
                Header(1, "radskman", "BEGIN"), Header(2, "radconct", "BEGIN"), Header(3, "radpinit", "BEGIN"),
                Header(3, "radpinit", "END"), Header(2, "radconct", "END"), Header(1, "radskman", "END"),
                Header(4, "radstgrq", "BEGIN"), Header(4, "radstgrq", "END")).Sections;

            Assert.That(sections.Select(s => s.Type), Is.EqualTo(new[] { "radskman", "radstgrq" }));
            Assert.That(sections[0].SubSections.Select(s => s.Type), Is.EqualTo(new[] { "radconct" }));
            Assert.That(sections[0].SubSections[0].SubSections.Select(s => s.Type + ":" + s.Start + "-" + s.End), Is.EqualTo(new[] { "radpinit:2-3" }));

            // An END line whose closing bracket has been trimmed still yields RC "0".
            sections = WriteAndRead(Header(1, "radskman", "BEGIN"), Header(1, "radskman", "END").TrimEnd(']')).Sections;
            Assert.That(sections.Single().RC, Is.EqualTo("0"));
        }
    }
}
