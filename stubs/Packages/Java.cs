// Stand-in for Android's Java.Net (Mono.Android, not on this machine): the exception type shared code catches.
namespace Java.Net
{
    public class SocketException : Exception
    {
        public SocketException() { }

        public SocketException(string message) : base(message) { }

        public SocketException(string message, Exception innerException) : base(message, innerException) { }
    }
}
