/*
 * Creates a folder for the current session under the web application's root, inside either a
 * Download or an Upload folder, and stores its path in session state so later requests in the same
 * session can find it. All the work happens in the constructor. The properties only expose the
 * paths it computed.
 */
using System.Web.UI;

namespace CommonLibrary
{
    public class CreateDirectory
    {
        public const string DownloadDirectory = "Download";
        public const string UploadDirectory = "Upload";
        private string basePath;
        private string fullDirectory;
        private string directoryName;
        public string BasePath
        {
            get { return basePath; }
        }

        public string FullDirectory
        {
            get { return fullDirectory; }
        }

        public string DirectoryName
        {
            get { return directoryName; }
        }
        /// <summary>
        /// DownOrUp false selects Download and true selects Upload. For example, an application
        /// mapped to C:\site with true gives C:\site\Upload\&lt;session id&gt;\, ending in a
        /// backslash.
        /// </summary>
        public CreateDirectory(Page page, bool DownOrUp)
        {
            if (!DownOrUp)
            {     
                basePath = page.Server.MapPath(page.Request.ApplicationPath) + "\\" + DownloadDirectory + "\\";
            }
            else
            {
                basePath = page.Server.MapPath(page.Request.ApplicationPath) + "\\" + UploadDirectory + "\\";
            }
            directoryName = page.Session.SessionID;
            fullDirectory = basePath + directoryName + "\\";
            // Directory.CreateDirectory does nothing when the folder already exists, so a second
            // construction in the same session reuses it.
            System.IO.Directory.CreateDirectory(fullDirectory);
            if (!DownOrUp)
                page.Session["DownloadPath"] = fullDirectory;
            else
                page.Session["UploadPath"] = fullDirectory;
        }
    }
}
