// Plain stand-in for Revit's API (host program, not to be had here): attributes and exceptions.
namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        /// <summary>
        /// The mode is discarded and no Mode property exists, unlike Revit's attribute, which keeps
        /// the mode.
        /// </summary>
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message = null) : base(message)
        {
        }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message = null) : base(message)
        {
        }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message = null) : base(message)
        {
        }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message = null) : base(message)
        {
        }
    }
}
