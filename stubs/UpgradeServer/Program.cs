// A small stand-in for the firmware upgrade server that the System page asks for its firmware
// list (the real server can't be had). It serves the Intel HEX files of one folder, each named
// <id>_<version>.hex, with an optional <id>_<version>.txt beside it whose text is the memo in every
// language. "/" (the program adds ?SN=<machine id>) answers the JSON list of those files, a listed
// file's name answers its bytes, and anything else answers 404.
// Usage: UpgradeServer.exe [prefix] [folder]   (defaults http://localhost:8080/ and firmware)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace UpgradeServer
{
    [DataContract]
    public class Memo
    {
        [DataMember(Order = 0)] public string cn;
        [DataMember(Order = 1)] public string en;
        [DataMember(Order = 2)] public string tw;
        [DataMember(Order = 3)] public string jp;
    }

    [DataContract]
    public class FirmwareVersion
    {
        [DataMember(Order = 0)] public int id;
        [DataMember(Order = 1)] public string version;
        [DataMember(Order = 2)] public Memo memo;
        [DataMember(Order = 3)] public string download_url;
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : "firmware");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Serving " + folder + " at " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, prefix, folder);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string prefix, string folder)
        {
            string root = new Uri(prefix).AbsolutePath;
            string name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(root.Length));
            Dictionary<string, FirmwareVersion> files = List(prefix, folder);
            HttpListenerResponse response = context.Response;
            if (name == "")
            {
                response.ContentType = "application/json; charset=utf-8";
                new DataContractJsonSerializer(typeof(FirmwareVersion[])).WriteObject(response.OutputStream, new List<FirmwareVersion>(files.Values).ToArray());
            }
            else if (files.ContainsKey(name))
            {
                byte[] data = File.ReadAllBytes(Path.Combine(folder, name));
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        // One entry for each <id>_<version>.hex in the folder, keyed by its file name.
        private static Dictionary<string, FirmwareVersion> List(string prefix, string folder)
        {
            Dictionary<string, FirmwareVersion> files = new Dictionary<string, FirmwareVersion>();
            foreach (string path in Directory.GetFiles(folder, "*.hex"))
            {
                string fileName = Path.GetFileName(path);
                string[] parts = Path.GetFileNameWithoutExtension(path).Split(new[] { '_' }, 2);
                int id;
                if (parts.Length != 2 || !int.TryParse(parts[0], out id))
                {
                    continue;
                }
                string memoPath = Path.ChangeExtension(path, ".txt");
                string text = File.Exists(memoPath) ? File.ReadAllText(memoPath) : "";
                files[fileName] = new FirmwareVersion()
                {
                    id = id,
                    version = parts[1],
                    memo = new Memo() { cn = text, en = text, tw = text, jp = text },
                    download_url = prefix + Uri.EscapeDataString(fileName)
                };
            }
            return files;
        }
    }
}
