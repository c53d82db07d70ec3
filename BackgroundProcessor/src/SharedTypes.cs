// The contracts of the data sync server and the license server, reached over .NET Remoting at
// tcp://IP:PORT/server.rem. Every string passed is a clsStringCode message.

namespace SharedTypes
{
    public interface IFileSynchronizationService
    {
        string Test(string ClientCode);
        string Login(string ClientCode);
        string Logout(string ClientCode);
        string NodeCommand(string ClientCode);

        // Count lines of a text file from line Start, compressed
        byte[] GetFileLines(string ClientCode, string ServerFileName, int Start, int Count, out bool EndOfFile, out bool Failed, out string InfoCode);

        byte[] GetFileChunk(string ClientCode, string ServerFileName, int Position, int Length, out bool Failed, out string InfoCode);
        byte[] GetFileChunkComp(string ClientCode, string ServerFileName, int Position, int Length, out bool Failed, out string InfoCode);

        // true when the chunk was saved
        bool SaveFileChunk(string ClientCode, string ServerFileName, int Position, byte[] Data, out string InfoCode);
        bool SaveFileChunkComp(string ClientCode, string ServerFileName, int Position, byte[] Data, out string InfoCode);
    }
}

namespace SharedLicTypes
{
    public interface IFileSynchronizationService
    {
        string GetLicense(string ClientCode);
    }
}
