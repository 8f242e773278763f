// Stand-in for Chilkat (Chilkat Software's IMAP and Gzip components; they need a licence key,
// which this project does not have and will not get). Written from the callers only
// (src/MainWindow.6.cs, .12.cs and the engine's kind 21). The licence is always refused:
// UnlockComponent returns false whatever key it is given, and every other call fails too
// (returns false), with LastErrorText saying why. No key is ever accepted.
namespace Chilkat
{
    /// <summary>IMAP client component: refuses its licence, so it never connects.</summary>
    public class Imap
    {
        public Imap()
        {
            LastErrorText = Licence.NotUnlocked;
        }

        /// <summary>Why the last call failed.</summary>
        public string LastErrorText { get; private set; }

        public bool Ssl { get; set; }

        public int Port { get; set; }

        /// <summary>Always false: the licence key is refused.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = Licence.Refused;
            return false;
        }

        public bool Connect(string hostname) { return Fail(); }

        public bool Login(string login, string password) { return Fail(); }

        public bool CreateMailbox(string mailbox) { return Fail(); }

        public bool DeleteMailbox(string mailbox) { return Fail(); }

        public bool AppendMime(string mailbox, string mimeText) { return Fail(); }

        public bool Disconnect() { return Fail(); }

        bool Fail()
        {
            LastErrorText = Licence.NotUnlocked;
            return false;
        }
    }

    /// <summary>Gzip component: refuses its licence, so it never uncompresses.</summary>
    public class Gzip
    {
        public Gzip()
        {
            LastErrorText = Licence.NotUnlocked;
        }

        public string LastErrorText { get; private set; }

        /// <summary>Always false: the licence key is refused.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = Licence.Refused;
            return false;
        }

        /// <summary>Always false: nothing is written to outPath.</summary>
        public bool UncompressFile(string inPath, string outPath)
        {
            LastErrorText = Licence.NotUnlocked;
            return false;
        }
    }

    static class Licence
    {
        internal const string Refused = "The Chilkat licence was refused: no licence key is accepted here.";
        internal const string NotUnlocked = "The Chilkat component is not unlocked: its licence was refused.";
    }
}
