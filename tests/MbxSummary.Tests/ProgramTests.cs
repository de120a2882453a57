/*
 * Runs the built MbxSummary.dll as a child process under dotnet and checks what it prints to
 * standard output. Each test writes item files into a temporary store with WriteItem, then Run
 * starts the program with EXCHANGE_STORE set to that store. SummaryLines then extracts the
 * per-class lines for comparison.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MbxSummary.Tests
{
    /// <summary>
    /// Each test runs the built program as users start it, with EXCHANGE_STORE pointed at a store
    /// that the test writes in a temporary folder.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty store, and
        /// Dispose removes it afterwards.
        /// </summary>
        private readonly string _store = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_store, true);
        }

        [Fact]
        public void SummarisesEveryFolderFromTheRootInOrderOfFirstAppearance()
        {
            // This item sits in the mailbox root, outside Inbox, yet it is counted with the Inbox
            // note: 100 + 300 gives 2 items and 400 bytes.
            WriteItem("EXCH01/jsmith/note", "IPM.Note", 100);
            WriteItem("EXCH01/jsmith/Inbox/note", "IPM.Note", 300);
            // IPM.NOTE differs from IPM.Note only in case, and the expected output gives it its
            // own line.
            WriteItem("EXCH01/jsmith/Inbox/shouting", "IPM.NOTE", 50);
            WriteItem("EXCH01/jsmith/Inbox/Projects/big", "IPM.Big", 1500000);
            WriteItem("EXCH01/jsmith/Sent Items/contact", "IPM.Contact", 20);
            // The two archive items total 3000000000 bytes, which is past the int range. The
            // expected line shows the full total: Kb is 3000000000 / 1024 truncated to 2929687,
            // and Mb is 2929687 / 1024 truncated to 2861.
            WriteItem("EXCH01/jsmith/Sent Items/old", "IPM.Archive", 1500000000);
            WriteItem("EXCH01/jsmith/Sent Items/older", "IPM.Archive", 1500000000);

            Assert.Equal(new[]
            {
                "IPM.Note : 2 items.  Size : 400 (bytes) 0 (Kb) 0 (Mb)",
                "IPM.NOTE : 1 items.  Size : 50 (bytes) 0 (Kb) 0 (Mb)",
                "IPM.Big : 1 items.  Size : 1500000 (bytes) 1464 (Kb) 1 (Mb)",
                "IPM.Contact : 1 items.  Size : 20 (bytes) 0 (Kb) 0 (Mb)",
                "IPM.Archive : 2 items.  Size : 3000000000 (bytes) 2929687 (Kb) 2861 (Mb)",
            }, SummaryLines(Run("EXCH01", "jsmith")));
        }

        [Fact]
        public void RefusesAWrongCommandLine()
        {
            string output = Run("EXCH01");

            Assert.Contains("You must enter the name of an Exchange server followed by a mailbox alias.", output);
            // A bad command line must stop before the server header is printed.
            Assert.DoesNotContain("Exchange Server:", output);
        }

        [Fact]
        public void ReportsAFailedLogonAndPrintsAnEmptySummary()
        {
            string output = Run("EXCH01", "nobody");

            Assert.Contains("Exception logged.", output);
            Assert.Contains("Message Class summary:", output);
            // A failed logon still prints the header but no class lines.
            Assert.Empty(SummaryLines(output));
        }

        private void WriteItem(string name, string messageClass, int size)
        {
            string path = Path.Combine(_store, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The message class fills the first line, and SetLength then pads the file to size
            // bytes, so the file length equals the size the test expects.
            File.WriteAllText(path, messageClass + "\n");
            // The rest of the item is a sparse run of zeros, so a large item takes no disk.
            using (FileStream item = File.OpenWrite(path))
                item.SetLength(size);
        }

        private string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MbxSummary.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["EXCHANGE_STORE"] = _store;

            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting for exit, so a full pipe cannot leave
                // the child blocked.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // The class lines: what stands between "Message Class summary:" and "End time:".
        private static string[] SummaryLines(string output)
        {
            // Trimming '\r' handles Windows line endings. Skip(1) drops the header line itself.
            return output.Split('\n').Select(l => l.TrimEnd('\r'))
                .SkipWhile(l => l != "Message Class summary:").Skip(1)
                .TakeWhile(l => !l.StartsWith("End time:"))
                .Where(l => l.Length > 0).ToArray();
        }
    }
}
