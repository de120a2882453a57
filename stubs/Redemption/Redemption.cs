// Stand-in for the Redemption library (a COM library over Outlook's MAPI) and for the Exchange
// server it logs on to. It reads a mailbox from a folder tree on this machine: the environment
// variable EXCHANGE_STORE names the folder that stands in for the servers (the working directory
// where it is unset), and mailbox M on server X is the folder EXCHANGE_STORE/X/M. Every subfolder
// is a mail folder; every file is one item, whose message class is its first line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Redemption
{
    public enum rdoDefaultFolders
    {
        olFolderInbox
    }

    public class RDOSession
    {
        private string _mailboxPath;

        public void LogonExchangeMailbox(string mailbox, string server)
        {
            string store = Environment.GetEnvironmentVariable("EXCHANGE_STORE") ?? Directory.GetCurrentDirectory();
            string path = Path.Combine(store, server, mailbox);
            if (!Directory.Exists(path))
                throw new Exception("Mailbox '" + mailbox + "' was not found on server '" + server + "'.");
            _mailboxPath = path;
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders folder)
        {
            return new RDOFolder(Path.Combine(_mailboxPath, "Inbox"));
        }

        public void Logoff()
        {
            _mailboxPath = null;
        }
    }

    public class RDOFolder
    {
        private readonly string _path;

        internal RDOFolder(string path)
        {
            _path = path;
        }

        public IEnumerable<RDOMail> Items
        {
            get { return InOrder(Directory.GetFiles(_path)).Select(f => new RDOMail(f)); }
        }

        public IEnumerable<RDOFolder> Folders
        {
            get { return InOrder(Directory.GetDirectories(_path)).Select(d => new RDOFolder(d)); }
        }

        public RDOFolder Parent
        {
            get { return new RDOFolder(Path.GetDirectoryName(_path)); }
        }

        // Items and subfolders come in ordinal order of their names, so a run prints the same each time.
        private static string[] InOrder(string[] paths)
        {
            Array.Sort(paths, StringComparer.Ordinal);
            return paths;
        }
    }

    public class RDOMail
    {
        private readonly string _messageClass;
        private readonly int _size;

        internal RDOMail(string path)
        {
            _messageClass = File.ReadLines(path).FirstOrDefault() ?? "";
            _size = (int)new FileInfo(path).Length;
        }

        public string MessageClass
        {
            get { return _messageClass; }
        }

        public int Size
        {
            get { return _size; }
        }
    }
}
