/*
 * Wraps FtpWebRequest calls against one root URI built from the endpoint. The constructor reads
 * the listing at once, and UploadFiles and Download re-read it through GetFileList before checking
 * sizes against MaxUpload, MaxDownload and MaxTotal. Transfers go through Copy in 64 KB blocks,
 * which checks StopFtp and reports positions in KB. Each transfer method ends by calling done
 * after its errors are logged or collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Client of the user's folder on the FTP storage. Limits are in MB. Progress is reported in KB:
    /// an upload's or delete's first report carries minus the total, the later ones the position.
    /// Errors are logged or returned, not thrown.
    /// </summary>
    public class FTPConnect
    {
        /// <summary>
        /// Bytes in a MB. The int limits are multiplied by this long, so the product does not
        /// overflow: MaxTotal 100 gives 104857600.
        /// </summary>
        private const long MB = 1048576;
        private const int BlockSize = 65536;

        private readonly string _root;
        private readonly NetworkCredential _credential;
        private readonly Action<string> _log;

        public FTPConnect(IPEndPoint address, string userName, string password, Action<string> log)
        {
            _root = "ftp://" + address + "/";
            _credential = new NetworkCredential(userName, password);
            _log = log;
            // Set before the first listing, so a failed listing leaves an empty list instead of
            // null.
            FilesList = new List<FileStruct>();
            GetFileList();
        }

        /// <summary>
        /// The list that GetFileList read last.
        /// </summary>
        public List<FileStruct> FilesList { get; private set; }

        /// <summary>
        /// Set to stop the running transfer before its next block.
        /// </summary>
        public bool StopFtp { get; set; }

        public int MaxTotal { get; set; }
        public int MaxUpload { get; set; }
        public int MaxDownload { get; set; }

        /// <summary>
        /// Space used against MaxTotal, from the last list; 0 while MaxTotal is not known.
        /// </summary>
        public int PercentUsed
        {
            // Multiplying by 100 before the integer division keeps precision: 50 MB used of
            // MaxTotal 200 gives 5242880000 / 209715200 = 25.
            get { return MaxTotal == 0 ? 0 : (int)(FilesList.Sum(f => f.Size) * 100 / (MaxTotal * MB)); }
        }

        private FtpWebRequest CreateRequest(string fileName, string method)
        {
            // Escaping keeps a name with spaces or # as one path segment. An empty name addresses
            // the root folder itself, which the listing uses.
            var request = (FtpWebRequest)WebRequest.Create(_root + Uri.EscapeDataString(fileName));
            request.Method = method;
            request.Credentials = _credential;
            // Binary mode sends the bytes unchanged, with no line-ending translation.
            request.UseBinary = true;
            return request;
        }

        public List<FileStruct> GetFileList()
        {
            try
            {
                var list = new List<FileStruct>();
                using (var response = CreateRequest(string.Empty, WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // permissions, links, owner, group, size, month, day, time or year, name
                        var parts = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                        // Only plain files are kept, because their rows start with "-". The limit
                        // of 9 keeps a name that contains spaces whole in parts[8].
                        if (parts.Length == 9 && parts[0].StartsWith("-"))
                        {
                            list.Add(new FileStruct { Name = parts[8], Size = long.Parse(parts[4]) });
                        }
                    }
                }
                // The list is replaced only after the whole listing was read, so a failure keeps
                // the previous one.
                FilesList = list;
            }
            catch (WebException ex)
            {
                _log("Reading the FTP file list failed: " + ex.Message);
            }
            return FilesList;
        }

        /// <returns>the errors, one a line; empty when all went well</returns>
        public string UploadFiles(IList<string> files, CheckFile check, ProgressChangedEventHandler progress, Action done)
        {
            var errors = new StringBuilder();
            // Space used is counted once from a fresh listing, then kept up to date locally after
            // each upload.
            var used = GetFileList().Sum(f => f.Size);
            foreach (var file in files)
            {
                if (StopFtp)
                {
                    break;
                }
                if (!check(file))
                {
                    continue;
                }
                var name = Path.GetFileName(file);
                var size = new FileInfo(file).Length;
                // An upload under an existing name overwrites that file, so its old size is taken
                // off. With 90 MB used, a 15 MB file replacing a 10 MB one gives 95 MB, which fits
                // a MaxTotal of 100.
                var replaced = FilesList.FirstOrDefault(f => f.Name == name);
                var newUsed = used + size - (replaced == null ? 0 : replaced.Size);
                if (size > MaxUpload * MB)
                {
                    errors.AppendLine(string.Format("{0} is larger than the upload limit of {1} MB", name, MaxUpload));
                }
                else if (newUsed > MaxTotal * MB)
                {
                    errors.AppendLine(string.Format("{0} does not fit into the storage of {1} MB", name, MaxTotal));
                }
                else
                {
                    try
                    {
                        var request = CreateRequest(name, WebRequestMethods.Ftp.UploadFile);
                        bool complete;
                        // The total in KB is rounded up by one, so a 3000-byte file reports -3 and
                        // a file under 1 KB still reports -1 rather than 0.
                        progress(this, new ProgressChangedEventArgs(-(int)(size / 1024 + 1), null));
                        using (var input = File.OpenRead(file))
                        using (var output = request.GetRequestStream())
                        {
                            complete = Copy(input, output, position => progress(this, new ProgressChangedEventArgs(position, null)));
                        }
                        if (complete)
                        {
                            // Getting the response after the request stream is closed completes
                            // the upload; only then is the space counted as used.
                            request.GetResponse().Close();
                            used = newUsed;
                        }
                        else
                        {
                            request.Abort();
                            errors.AppendLine("Upload of " + name + " stopped");
                        }
                    }
                    catch (WebException ex)
                    {
                        // The failure is recorded and the loop goes on with the next file.
                        errors.AppendLine("Upload of " + name + " failed: " + ex.Message);
                    }
                }
            }
            done();
            return errors.ToString();
        }

        public bool Download(string remoteFile, string localFile, Action<int, int> progress, Action done)
        {
            var result = false;
            // The remote name must match exactly. The size comes from a fresh listing.
            var file = GetFileList().FirstOrDefault(f => f.Name == remoteFile);
            if (file == null)
            {
                _log(remoteFile + " is not on the FTP storage");
            }
            else if (file.Size > MaxDownload * MB)
            {
                _log(string.Format("{0} is larger than the download limit of {1} MB", remoteFile, MaxDownload));
            }
            else
            {
                try
                {
                    // The same round-up as for uploads: progress gets the position and this total,
                    // both in KB.
                    var total = (int)(file.Size / 1024 + 1);
                    using (var response = CreateRequest(remoteFile, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                    using (var input = response.GetResponseStream())
                    using (var output = File.Create(localFile))
                    {
                        result = Copy(input, output, position => progress(position, total));
                    }
                    if (!result)
                    {
                        // A stopped download removes its partial local file.
                        File.Delete(localFile);
                    }
                }
                catch (WebException ex)
                {
                    _log("Download of " + remoteFile + " failed: " + ex.Message);
                }
            }
            done();
            return result;
        }

        public bool Delete(string fileName, ProgressChangedEventHandler progress, Action done)
        {
            var result = false;
            // Delete counts as a single step: -1 announces a total of one, then 1 marks it done.
            progress(this, new ProgressChangedEventArgs(-1, null));
            try
            {
                CreateRequest(fileName, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
                progress(this, new ProgressChangedEventArgs(1, null));
                result = true;
            }
            catch (WebException ex)
            {
                _log("Delete of " + fileName + " failed: " + ex.Message);
            }
            done();
            return result;
        }

        /// <returns>false when StopFtp stopped the copy</returns>
        private bool Copy(Stream input, Stream output, Action<int> report)
        {
            var buffer = new byte[BlockSize];
            long position = 0;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                // The check comes after a read and before the write, so the block just read is
                // dropped. StopFtp is not reset here, so it stays set until a caller clears it.
                if (StopFtp)
                {
                    return false;
                }
                output.Write(buffer, 0, read);
                position += read;
                // Position is truncated to whole KB: after two full blocks it reports 128.
                report((int)(position / 1024));
            }
            return true;
        }
    }
}
