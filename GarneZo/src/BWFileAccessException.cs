/*
 * Exception that wraps the error raised while accessing a file, keeping the file's path both in
 * PathName and in the message.
 */
using System;
using System.Runtime.Serialization;

namespace GarneZo
{
    [Serializable]
    public class BWFileAccessException : System.Exception
    {
        string _pathName;
        public string PathName { get { return _pathName; } } 

        public BWFileAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// With this constructor PathName stays null.
        /// </summary>
        public BWFileAccessException() :
            base()
        { }

        /// <summary>
        /// x becomes InnerException; for example, a pathName of "a.txt" gives the message "File in
        /// access: a.txt".
        /// </summary>
        public BWFileAccessException(string pathName, Exception x)
            : base(String.Format("File in access: {0}", pathName), x)
        {
            _pathName = pathName;
        }

    }
}
