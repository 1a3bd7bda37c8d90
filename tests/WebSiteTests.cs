/*
 * Runs the example site's Host.exe under mono, captures the page it prints, and checks that the
 * upload and download folders it names end in the session folder, exist on disk and match the
 * session's stored paths.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class WebSiteTests
    {
        [Fact]
        public void PageMakesTheSessionsUploadAndDownloadFolders()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(SqlServerStandIn.Root, "examples/WebSite/bin/Host.exe") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP=all makes Mono map Windows-style paths, such as the page's backslashes,
            // onto this file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            string page;
            using (var host = Process.Start(start))
                page = host.StandardOutput.ReadToEnd();

            string session = Line(page, "Session folder name: ");
            string upload = Line(page, "Upload FullDirectory: ");
            string download = Line(page, "Download FullDirectory: ");
            Assert.EndsWith("\\Upload\\" + session + "\\", upload);
            Assert.EndsWith("\\Download\\" + session + "\\", download);
            Assert.True(Directory.Exists(upload.Replace('\\', '/')), upload);
            Assert.True(Directory.Exists(download.Replace('\\', '/')), download);
            Assert.Equal(upload, Line(page, "Session[\"UploadPath\"]: "));
            Assert.Equal(download, Line(page, "Session[\"DownloadPath\"]: "));
        }

        static string Line(string page, string label)
        {
            // Single fails the test if a label is missing or repeated, and Trim drops the carriage
            // return left by \r\n line ends.
            return page.Split('\n').Single(l => l.StartsWith(label)).Substring(label.Length).Trim();
        }
    }
}
