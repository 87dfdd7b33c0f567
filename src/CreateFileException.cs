/*
 * Wraps a file-creation failure together with the full path that was attempted.
 */
using System;
using System.IO;

namespace CefSharpServer
{
    public class CreateFileException : Exception
    {
        public string Path { get; }

        public CreateFileException(string path, Exception innerException)
            : base ("Could not create file.", innerException)
        {
            Path = path;
        }
    }
}
