// Stand-in for the client of the SMEV file exchange (the interagency electronic interaction
// service), which these machines cannot reach. It keeps the exchanged files in a local folder, one
// subfolder per kind of file, named by the appSetting "SMEVFileFolder" (relative to the program's
// folder); without that setting the service is not configured.
using System;
using System.Configuration;
using System.IO;
using IS.DaldeNia.Platform.Core.Data.Consts;

namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    /// <summary>
    /// The kind of a file in the exchange: a template file, or an inspectorate's reply.
    /// </summary>
    public enum EnumFileModelType
    {
        file,
        REPLY
    }
}

namespace IS.DaldeNia.Platform.DAL.Common
{
    public class SMEVFileTransferHelper
    {
        private static string Folder
        {
            get
            {
                var folder = ConfigurationManager.AppSettings["SMEVFileFolder"];
                return string.IsNullOrWhiteSpace(folder) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            }
        }

        public bool IsServiceConfigurated()
        {
            return Folder != null;
        }

        /// <summary>
        /// Stores the bytes under a new reference (keeping the extension) and returns it. Its
        /// callers check IsServiceConfigurated first.
        /// </summary>
        public string SendFile(byte[] bytes, string name, string extension, string messageId, EnumFileModelType type, out string error)
        {
            error = string.Empty;
            var folder = Path.Combine(Folder, type.ToString());
            Directory.CreateDirectory(folder);
            var reference = Guid.NewGuid().ToString("N") + extension;
            File.WriteAllBytes(Path.Combine(folder, reference), bytes);
            return reference;
        }

        /// <summary>
        /// Opens the file behind a reference of the given kind; null with error set when there is
        /// no such file.
        /// </summary>
        public Stream GetFile(string reference, EnumFileModelType type, out string error)
        {
            error = string.Empty;
            var path = IsServiceConfigurated() && !string.IsNullOrEmpty(reference)
                ? Path.Combine(Folder, type.ToString(), Path.GetFileName(reference)) : null;
            if (path == null || !File.Exists(path))
            {
                error = "Файл не найден в СМЭВ: " + reference;
                return null;
            }
            return File.OpenRead(path);
        }
    }
}
