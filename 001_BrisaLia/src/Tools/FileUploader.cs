/*
 * Uploads a zip file to a given URI with an HTTP PUT. SendFile first checks the file through
 * AssertZipFile. It then streams the file in chunks of at most 1 MiB into an unbuffered request
 * with Content-Length set, advancing a taskbar progress bar by the bytes written. The reply body
 * goes through Client.HandleResponse into an UploadResponse, and an unsuccessful reply throws.
 * Every failure is printed to the console in color and then rethrown.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using BrisaLia.Models;
using log4net;
using Newtonsoft.Json;
using Belmeto;
using Belmeto.Diagnostics;

namespace BrisaLia.Tools {
    /// <summary>
    /// Upload files to server, via http-put
    /// </summary>
    public class FileUploader {
        /// <summary>
        /// 1048576 bytes is 1 MiB, so each write to the request stream is at most this size.
        /// </summary>
        const int MaxChunkSize = 1048576; // Max chunk: 1MB

        private static readonly ILog Log = LogManager.GetLogger("FileUploader");

        /// <summary>
        /// Defaults to 10 minutes, which SendFile converts to 600000 ms for HttpWebRequest.Timeout.
        /// </summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(10.0);

        /// <summary>
        /// A missing file throws NotFoundException before it is opened.
        /// </summary>
        public static void AssertZipFile(string fileName) {
            if (!File.Exists(fileName))
                throw new NotFoundException(string.Format("File {0} does not exist!", fileName));
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (var sr = new StreamReader(fs)) {
                    Char[] head = new char[4];
                    var count = sr.Read(head, 0, head.Length);
                    if (count < head.Length)
                        throw new Exception("File is too small!");
                    // Fewer than four characters, or a start other than 'P', 'K', 3, 4 (the zip
                    // local file header signature), throws.
                    if (head[0] != 'P' || head[1] != 'K' || head[2] != 3 || head[3] != 4) {
                        throw new Exception("Not a zip file!!");
                    }
                }
            }
        }

        public static UploadResponse SendFile(string fileName, string uri) {
            string method = "PUT";
            if (Defaults.Debug || Defaults.Verbose) {
                using (new ColoredConsole(ConsoleColor.White))
                    Console.Write(method);
                using (new ColoredConsole(ConsoleColor.Gray))
                    Console.Write(string.Format(" {0}", fileName));
                using (new ColoredConsole(ConsoleColor.DarkGray))
                    Console.Write(" to ");
                using (new ColoredConsole(ConsoleColor.Cyan))
                    Console.Write(uri);
                using (new ColoredConsole(ConsoleColor.DarkGray))
                    Console.WriteLine("...");
            }

            try {
                AssertZipFile(fileName);
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    // Lengths above Int32.MaxValue are refused because the progress bar and the
                    // byte counter below take int values.
                    if (fs.Length > Int32.MaxValue)
                        throw new Exception("File too long!");
                    int length = Convert.ToInt32(fs.Length);
                    using (TaskbarProgress tp = new TaskbarProgress(length)) {
                        Log.Debug(uri);

                        var request = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(uri);
                        request.Method = method;
                        if (method != "GET")
                            request.ContentLength = fs.Length; // here we specify the Content-Length attribute in the request header     
                        request.Timeout = Convert.ToInt32(Timeout.TotalMilliseconds);
                        request.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        // With buffering off, the Content-Length set above must be in place before
                        // the request stream opens. The body then goes out as it is written
                        // instead of being held in memory.
                        request.AllowWriteStreamBuffering = false;
                        if (method != "GET") {
                            using (var requestStream = request.GetRequestStream()) {
                                long lRemain = fs.Length;
                                long lToRead = lRemain;
                                int lRead = 0;
                                int bytes = 0;
                                while (lRead < lRemain) {
                                    // The buffer shrinks to the remaining length for the last
                                    // chunk. For example, a 2,500,000-byte file is sent as
                                    // 1,048,576 + 1,048,576 + 402,848 bytes.
                                    var data = lToRead < MaxChunkSize ? new byte[lToRead] : new byte[MaxChunkSize];
                                    var read = fs.Read(data, 0, data.Length);
                                    requestStream.Write(data, 0, data.Length);
                                    lRead += read;
                                    lToRead -= read;
                                    bytes += data.Length;
                                    // At the end, bytes reaches the file length, which is the
                                    // maximum given to TaskbarProgress.
                                    tp.SetProgressValue(bytes);
                                }
                            }
                        }

                        var res = request.GetResponse();
                        var s = res.GetResponseStream();
                        if (s == null) throw new Exception("Upload has no response!?");
                        using (var sr = new StreamReader(s)) {
                            var json = sr.ReadToEnd();
                            // UploadResponse's constructor rejects a blank fileName, so such a
                            // reply fails here, just as one with Success false fails below.
                            UploadResponse uploadResponse = Client.HandleResponse<UploadResponse>(json);
                            if (!uploadResponse.Success)
                                throw new Exception("Upload error");
                            Log.Debug(string.Format("{0} uploaded.", uploadResponse.FileName));
                            return uploadResponse;
                        }
                    }
                }
            }
            catch (System.Net.WebException ex) {
                using (new ColoredConsole(ConsoleColor.White))
                    Console.Write("File Send Error: ");
                using (new ColoredConsole(ConsoleColor.Magenta))
                    Console.WriteLine(string.Format("{0}", ex.Message));
                // With Verbose on, the server's error body is printed too. A missing response or a
                // read failure is swallowed so that the original WebException is still rethrown.
                if (Defaults.Verbose) {
                    try {
                        using (var s = ex.Response.GetResponseStream()) {
                            if (s != null)
                                using (StreamReader sr = new StreamReader(s)) {
                                    Console.WriteLine(sr.ReadToEnd());
                                }
                        }
                    }
                    catch {
                        // ignored
                    }
                }
                throw;
            }
            catch (Exception ex) {
                using (new ColoredConsole(ConsoleColor.White))
                    Console.Write("File Send Error: ");
                using (new ColoredConsole(ConsoleColor.Magenta))
                    Console.WriteLine(string.Format("{0}", ex.Message));
                throw;
            }
        }
    }
}
