// Stand-in for WPF's System.Windows.MessageBox, which Mono lacks: the message is written to
// standard error instead of a window.
namespace System.Windows
{
    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            Console.Error.WriteLine(messageBoxText);
        }
    }
}
