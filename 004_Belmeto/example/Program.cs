/*
 * Runs a console walk-through of several Belmeto parts in turn: console logging, a JSON config
 * saved and loaded again with an overlay file beside it in a throwaway temp folder, a TOTP code
 * checked against itself and against a fixed code, a parsed header block, and a generated
 * sentence. Each step only prints its results, and the temp folder is removed before the TOTP
 * step.
 */
using System;
using System.IO;
using Belmeto.Configuration;
using Belmeto.Data;
using Belmeto.Diagnostics;
using Belmeto.Log4Net;
using Belmeto.Net.Headers;
using Belmeto.Sys.Security;
using log4net;
using log4net.Core;

namespace Belmeto.Example
{
    /// <summary>
    /// A caller using Belmeto: logging, a JSON config with an overlay file, a TOTP code, a header
    /// block and some placeholder text.
    /// </summary>
    public static class Program
    {
        public class Settings
        {
            public string Server { get; set; }
            public int Port { get; set; }
            public string Note { get; set; }
        }

        public static void Main()
        {
            ILog log = Logging.GetLogger("Example");
            Log4Helper.ConfigureDiag(Level.Info);
            log.Info("Logging to the console through Log4Helper.ConfigureDiag");

            // A new Guid in the folder name keeps runs apart; the recursive delete after the
            // config step removes both JSON files with the folder.
            string folder = Path.Combine(Path.GetTempPath(), "belmeto-example-" + Guid.NewGuid().ToString("N"));
            var config = new JsonConfigEx<Settings>(Path.Combine(folder, "config.json"));
            config.Save(new Settings { Server = "http://127.0.0.1:8080", Port = 8080, Note = "" });
            // The overlay sets only Port, so Server can only come from config.json while Port
            // differs between the two files.
            File.WriteAllText(Path.Combine(folder, ".config.json"), "{ \"Port\": 9090 }");
            var settings = new Settings();
            bool loaded = config.Load(settings);
            Console.WriteLine($"config.json: {File.ReadAllText(config.MainConfigFile.FullName).Replace(Environment.NewLine, " ")}");
            Console.WriteLine($"Load: {loaded}, Server {settings.Server}, Port {settings.Port} (from .config.json)");
            Directory.Delete(folder, true);

            var totp = new TOTP { Identity = "alice@example.org" };
            string code = totp.Code;
            Console.WriteLine($"TOTP secret: {totp.SecretKey}, code {code}, IsValid {totp.IsValid(code)}, IsValid(\"000000\") {totp.IsValid("000000")}");
            Console.WriteLine($"QR link: {totp.GetQRLink()}");

            // The space that starts the second line folds it into the Content-Type field, and the
            // empty line ends the block.
            var header = HttpHeaderList.Parse("Content-Type: text/plain;\r\n charset=iso-8859-1\r\nContent-Disposition: attachment; filename=\"notes.txt\"\r\n\r\n");
            foreach (HeaderField field in header.Headers)
            {
                Console.WriteLine($"Header {field.Name}: {field.Value}");
            }
            // The indexes rely on the fields keeping their order in the text: Content-Type first,
            // Content-Disposition second.
            Console.WriteLine($"Charset encoding: {header.Headers[0].ContentType.CharsetEncoding.WebName}, file name: {header.Headers[1].ContentDisposition.FileName}");

            Console.WriteLine($"Lorem ipsum: {LoremIpsum.GenerateSentence(4, 8)}.");
        }
    }
}
