/*
 * Decrypts Base64 DES ciphertext into text and writes messages to the Windows event log. Decrypt
 * takes its key and IV as ASCII strings, and each logging method makes sure an event source exists
 * before writing, then closes the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Runtime.CompilerServices;

namespace IxraVik
{
    public static class Err
    {
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string cryptedString, string desKey, string desIv)
        {
            
            // Null or empty input throws before any crypto objects are created.
            if (string.IsNullOrEmpty(cryptedString))
            {
                
                throw new ArgumentNullException(StringTable.ZZjUuhaX4(0));
            }
          
            var des = new System.Security.Cryptography.DESCryptoServiceProvider();
            
            // ASCII gives one byte per character, and DES needs an 8-byte key and IV, so other
            // lengths fail when the decryptor is created.
            var key = System.Text.Encoding.ASCII.GetBytes(desKey);
            
            var iv = System.Text.Encoding.ASCII.GetBytes(desIv);
            
            var cs = new System.Security.Cryptography.CryptoStream(new System.IO.MemoryStream(Convert.FromBase64String(cryptedString)), des.CreateDecryptor(key, iv), System.Security.Cryptography.CryptoStreamMode.Read);
            
            // Reads all decrypted bytes as text, so a wrong key or bad padding surfaces as an
            // exception here.
            return new System.IO.StreamReader(cs).ReadToEnd();
        }

        #region Event Logging
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteEventLogEntry(string message, EventLogEntryType logType)
        {
            EventLog ev = new EventLog();
            // Creating an event source usually needs administrative rights.
            if (!EventLog.SourceExists(StringTable.ZZjUuhaX4(114)))
                EventLog.CreateEventSource(StringTable.ZZjUuhaX4(146), StringTable.ZZjUuhaX4(178));
            ev.Source = StringTable.ZZjUuhaX4(204);
            ev.WriteEntry(message, logType);
            ev.Close();

        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteEventLogEntryWarning(string message)
        {
            EventLog ev = new EventLog();
            if (!EventLog.SourceExists(StringTable.ZZjUuhaX4(236)))
                EventLog.CreateEventSource(StringTable.ZZjUuhaX4(268), StringTable.ZZjUuhaX4(300));
            ev.Source = StringTable.ZZjUuhaX4(326);
            // Same steps as WriteEventLogEntry, with the entry type fixed to Warning.
            ev.WriteEntry(message, EventLogEntryType.Warning);
            ev.Close();

        }

        #endregion

    }
}
