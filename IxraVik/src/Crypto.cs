namespace Utilities
{
    /// <summary>
    /// Decrypts the licence text that HasValidTable reads, with the same DES key placeholders as
    /// VelmevikApplication. No key is made here, so the licence check keeps refusing.
    /// </summary>
    public static class Crypto
    {
        public static string Decrypt(string cryptedString)
        {
            return IxraVik.Err.Decrypt(cryptedString, "<DES_KEY>", "<DES_IV>");
        }
    }
}
