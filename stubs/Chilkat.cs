// Stand-in for Chilkat (Chilkat Software's IMAP and Gzip components; they need a licence key,
// which this project does not have and will not get). Written from the callers only
// (src/MainWindow.MigrationFoldersAndImap.cs, MainWindow.ReportTreeAndHandlers.cs and the
// engine's kind 21). The licence is always refused: Imap.UnlockComponent returns false whatever
// key it is given, and every other call fails too (returns false). No key is ever accepted.
namespace Chilkat
{
    /// <summary>IMAP client component: refuses its licence, so it never connects.</summary>
    public class Imap
    {
        public bool Ssl { get; set; }

        public int Port { get; set; }

        /// <summary>Always false: the licence key is refused.</summary>
        public bool UnlockComponent(string unlockCode) { return false; }

        public bool Connect(string hostname) { return false; }

        public bool Login(string login, string password) { return false; }

        public bool CreateMailbox(string mailbox) { return false; }

        public bool DeleteMailbox(string mailbox) { return false; }

        public bool AppendMime(string mailbox, string mimeText) { return false; }

        public bool Disconnect() { return false; }
    }

    /// <summary>Gzip component: its licence is never unlocked, so it never uncompresses.</summary>
    public class Gzip
    {
        /// <summary>Always false: nothing is written to outPath.</summary>
        public bool UncompressFile(string inPath, string outPath) { return false; }
    }
}
