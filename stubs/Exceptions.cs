// Stand-in for the AutoMate host: the errors a step can end with.
using System;

namespace AutoMate.Plugins
{
    public class AutoMateException : Exception
    {
        public AutoMateException(string message) : base(message)
        {
        }

        /// <summary>
        /// The error number, 0 for the host's own errors.
        /// </summary>
        public int Code { get; protected set; }
    }

    /// <summary>
    /// An activity's error: a plug-in's error code and its message.
    /// </summary>
    public class ActivityException : AutoMateException
    {
        public ActivityException(Enum code, string message) : base(message)
        {
            Code = Convert.ToInt32(code);
        }
    }
}
