namespace till.runtime
{
    /// <summary>
    /// Hides the program's own stored strings. The scheme is not part of this source: the text
    /// passes through unchanged.
    /// </summary>
    internal static class TextCipher
    {
        internal static void Initialize() { }

        internal static string Encrypt(string text) => text;

        internal static string Decrypt(string text) => text;
    }
}
