// Stand-in for Windows Installer (DTF): the exception a failed install throws.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class InstallerException : Exception
    {
        private readonly Record _record;

        public InstallerException(int error, string text) : base(text)
        {
            _record = new Record(error, text);
        }

        public Record GetErrorRecord()
        {
            return _record;
        }
    }
}
