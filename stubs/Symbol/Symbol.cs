// Stand-in for the Symbol EMDK, the scanner SDK of the handheld device: the namespaces Symbol,
// Symbol.Exceptions and Symbol.Barcode, with only the members that the price checker calls.
// There is no scanner here: each line typed on the program's standard input is one bar code.
using System;

namespace Symbol
{
    public enum Results
    {
        SUCCESS = 0,
        SCNR_CANCELED = -1610612707,
        SCNR_HDWERR = -1610612701
    }

    public static class Win32
    {
        /// <summary>The stand-in answers as the Windows CE device that it replaces.</summary>
        public static string PlatformType
        {
            get { return "WindowsCE"; }
        }
    }
}

namespace Symbol.Exceptions
{
    public class OperationFailureException : Exception
    {
        public int Result;

        public OperationFailureException(string message, int result) : base(message)
        {
            Result = result;
        }
    }

    public class InvalidRequestException : Exception
    {
        public InvalidRequestException(string message) : base(message)
        {
        }
    }

    public class InvalidIndexerException : Exception
    {
        public InvalidIndexerException(string message) : base(message)
        {
        }
    }
}
