// Stand-in for the program's hidden string table: it decodes nothing and holds no text.
// Get(n) gives back the number n as text, so every hidden string reads as its own number.

namespace RemoteFidelService
{
    internal static class StringTable
    {
        internal static string Get(int n)
        {
            return n.ToString();
        }
    }
}
