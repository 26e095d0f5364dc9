// Stand-in for the WPF MessageBox (PresentationFramework, which Mono does not have). There is no
// screen here, so it writes the caption and message to the standard error and returns.
namespace System.Windows
{
    public enum MessageBoxButton { OK }

    public enum MessageBoxImage { Exclamation, Warning }

    public static class MessageBox
    {
        public static void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine(caption + ": " + messageBoxText);
        }
    }
}
