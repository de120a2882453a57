using Redemption;
using System;
using System.Collections.Generic;

namespace MbxSummary
{
    class Program
    {
        /// <summary>
        /// This holds the running item count and total size in bytes for one message class.
        /// </summary>
        public class MsgClassInfo
        {
            // Private member-variables
            private string _msgClassName;
            private int _numItems;
            private long _sizeItems;

            public string msgClassName
            {
                get { return _msgClassName; }
                set { _msgClassName = value; }
            }

            public int numItems
            {
                get { return _numItems; }
                set { _numItems = value; }
            }

            public long sizeItems
            {
                get { return _sizeItems; }
                set { _sizeItems = value; }
            }
        }

        /// <summary>
        /// There is one entry per distinct message class, kept in order of first appearance, and
        /// the summary prints the entries in that order.
        /// </summary>
        public static List<MsgClassInfo> msgClasses = new List<MsgClassInfo>(); // Initializing the list
        public static int msgClassMaxLength = 0;

        public static string g_ExchangeServer;
        public static string g_MailboxName;

        static void Main(string[] args)
        {
            doutput("\n**********************************");
            doutput("**   Message Class Summariser.  **");
            doutput("**********************************\n");


            if (!CheckCommandLineValues(args))
                return;


            doutput("Exchange Server: " + g_ExchangeServer);
            doutput("Mailbox Name   : " + g_MailboxName);
            doutput("\n");

            doutput("Start time: " + DateTime.Now);

            ProcessMbx(g_ExchangeServer, g_MailboxName);

            OutputSummary();

            doutput("End time: " + DateTime.Now);
        }

        public static void OutputSummary()
        {
            doutput("Message Class summary:\n");

            // The sizes use integer division, which truncates, so 1,500,000 bytes prints as 1464
            // Kb and 1 Mb.
            foreach (MsgClassInfo mci in msgClasses)
                doutput(mci.msgClassName + " : " + mci.numItems + " items.  Size : " + mci.sizeItems + " (bytes) " + mci.sizeItems / 1024 + " (Kb) " + mci.sizeItems / 1024 / 1024 + " (Mb)");


            doutput("\n");
        }

        public static void ProcessMbx(string sExchangeServerName, string sMbxNickName)
        {
            //Create an instance of the Redemption RDOSession class called S
            Redemption.RDOSession S;


            S = new Redemption.RDOSession();
            try
            {
                //Create a connection to a server mailbox
                S.LogonExchangeMailbox(sMbxNickName, sExchangeServerName);
            }
            catch (Exception ex)
            {
                // A failed logon is only reported and the summary still runs, printing an empty
                // list.
                Console.WriteLine("{0} Exception logged.", ex);
                return;
            }

            // We can use the GetDefaultFolder method to open several well-known folders. In this example we are getting the inbox folder
            RDOFolder Fi = S.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);

            // Get parent folder of the inbox
            Redemption.RDOFolder Fc = Fi.Parent;
            // The walk starts at the parent of the Inbox, the mailbox root, so that every folder
            // below the root is visited, not only the Inbox subtree.
            CheckFolder(Fc, S);

            // Close the connection to the mailbox
            S.Logoff();
            S = null;
        }

        /// <summary>
        /// This recurses depth-first, handling a folder's own items before its subfolders, so the
        /// recursion depth follows the depth of the folder tree.
        /// </summary>
        public static void CheckFolder(Redemption.RDOFolder f, Redemption.RDOSession s)
        {
            // Iterate over all items in the current folder.
            foreach (Redemption.RDOMail M in f.Items)
            {
                ProcessMsg(M);
            }

            // Iterate over all sub folders in the current folder.
            foreach (Redemption.RDOFolder F in f.Folders)
            {
                CheckFolder(F, s);
            }
        }

        public static void ProcessMsg(Redemption.RDOMail M)
        {
            bool FoundMsgClass = false;
            int msgClassCounter = 0;

            // This is a linear search through the known classes, so the time per message grows
            // with the number of distinct classes seen.
            while (!FoundMsgClass && msgClassCounter < msgClasses.Count)
            {
                // Message class names are compared with case-sensitive ordinal string equality, so
                // classes that differ only in case are counted as separate entries.
                if (msgClasses[msgClassCounter].msgClassName == M.MessageClass)
                {

                    FoundMsgClass = true;
                    // Setting the flag ends the loop on the next test, so msgClassCounter stays on
                    // the index of the matching entry for the update below.
                    continue;
                }
                else
                    msgClassCounter++;
            }

            if (FoundMsgClass)
            {
                // Message class was already known, increment number of items and size of items.
                msgClasses[msgClassCounter].numItems++;
                // The total is a long, so a class can total far more than 2 GB.
                msgClasses[msgClassCounter].sizeItems += M.Size;
            }
            else
            {
                // Found new message class, add to list
                MsgClassInfo mci = new MsgClassInfo();
                mci.msgClassName = M.MessageClass;
                mci.numItems = 1;
                mci.sizeItems = M.Size;
                msgClasses.Add(mci);
            }
        }

        public static bool CheckCommandLineValues(string[] args)
        {
            // Check if we've recieved two paramters
            if (args.Length != 2)
            {
                doutput("You must enter the name of an Exchange server followed by a mailbox alias.\n\n");
                return false;
            }

            g_ExchangeServer = args[0];
            g_MailboxName = args[1];

            return true;
        }

        public static void doutput(string t)
        {
            Console.WriteLine(t);
        }
    }
}
