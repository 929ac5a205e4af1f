/*
 * Exception type with the four usual constructors and a helper that turns a parameter name into an
 * error text, which callers write to the log file instead of throwing.
 */
using System;
using System.Linq;
using System.Runtime;
using System.Runtime.Serialization;

namespace QuareVel.Sendmail
{
    [Serializable()]
    public class MyException : System.Exception
    {
        /// <summary>
        /// Matches "from" and "to" exactly, case-sensitively; any other name, including null,
        /// returns an empty string.
        /// </summary>
        public string ParamterExpection(string paramter)
        {
            switch (paramter)
            {
                case "from":
                    #region from
                    return ("Parameter FROM cannot be null or Empty");
                #endregion

                case "to":
                    #region to
                    return ("Parameter TO cannot be null or Empty");
                #endregion
            }
            return "";
        }

        /// <summary>
        /// Needed so the [Serializable] exception can be rebuilt from serialized data.
        /// </summary>
        protected MyException(SerializationInfo serialInfo, StreamingContext context) : base(serialInfo, context) { }
        public MyException() : base() {}
        public MyException(string message) : base(message) {}
        public MyException(string message, Exception innerException) : base(message, innerException) { }
    }
}
