namespace LordaRex
{
    // interface representing an IRemoteFidel object
    public interface IRemoteFidel
    {
        /// <summary>
        /// Results and errors alike come back as strings.
        /// </summary>
        string GetServerVersion();
        string ReadData(string s);
        string WriteData(string s);
    }
}
