namespace Manager.Persistence
{
    using System;

    // Raised when a record of a PersistentDictionary file cannot be read back intact.
    public sealed class FileCorruptedException : Exception
    {
        /// <summary>
        /// Carries a message naming the key whose value failed to read back.
        /// </summary>
        public FileCorruptedException(string message) : base(message)
        {
        }
    }
}
