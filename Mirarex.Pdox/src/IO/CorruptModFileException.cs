/*
 * Exception for an unreadable or invalid .mod descriptor; it carries that descriptor's path in
 * File alongside the message.
 */
using System;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    public sealed class CorruptModFileException : Exception
    {
        public FilePath File { get; private set; }

        public CorruptModFileException(string message, Exception innerException, FilePath file)
            : base(message, innerException)
        {
            File = file;
        }
    }
}
