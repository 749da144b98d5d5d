// Stand-in for Windows Installer (DTF): an error record (error number and its text).
namespace Microsoft.Deployment.WindowsInstaller
{
    public class Record
    {
        private readonly int _error;
        private readonly string _text;

        public Record(int error, string text)
        {
            _error = error;
            _text = text;
        }

        public override string ToString()
        {
            return "Error " + _error + ": " + _text;
        }
    }
}
