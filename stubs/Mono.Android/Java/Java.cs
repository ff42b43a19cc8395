// Stand-in for Java.IO.File (a path on the stand-in phone's storage) and
// Java.Lang.NumberFormatException.
using System;

namespace Java.IO
{
    public class File
    {
        public File(string pathname) => Path = pathname;

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }
}

namespace Java.Lang
{
    public class NumberFormatException : Exception
    {
        public NumberFormatException()
        {
        }

        public NumberFormatException(string message) : base(message)
        {
        }
    }
}
