// Stand-in for Acr.UserDialogs, which no registry here serves. On this headless machine an alert
// or a toast is one line on standard output, title first; a confirm prints its question and waits
// for the person's answer from DeviceInput.
using System;
using System.Threading.Tasks;
using GalveTro.Stubs;

namespace Acr.UserDialogs
{
    public enum ToastPosition
    {
        Top,
        Bottom
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        void Toast(string message);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleUserDialogs();

        public static class ToastConfig
        {
            public static TimeSpan DefaultDuration { get; set; }
            public static ToastPosition DefaultPosition { get; set; }
            public static System.Drawing.Color DefaultBackgroundColor { get; set; }
            public static System.Drawing.Color DefaultActionTextColor { get; set; }
        }
    }

    class ConsoleUserDialogs : IUserDialogs
    {
        static string OneLine(string text) => (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " ");

        public Task AlertAsync(string message, string title = null)
        {
            Console.WriteLine($"{OneLine(title)}: {OneLine(message)}");
            // The task is already complete when returned, whereas in the library it completes only
            // once the alert is dismissed.
            return Task.CompletedTask;
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            okText = okText ?? "OK";
            Console.WriteLine($"{OneLine(title)}: {OneLine(message)} [{okText}/{cancelText ?? "Cancel"}]");
            var answer = (await DeviceInput.AskAsync())?.Trim() ?? string.Empty;
            return answer.Equals(okText, StringComparison.OrdinalIgnoreCase)
                || answer.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || answer.Equals("ok", StringComparison.OrdinalIgnoreCase);
        }

        public void Toast(string message)
        {
            // Duration, position and the ToastConfig colours are ignored here, whereas the library
            // shows a styled popup that disappears on its own.
            Console.WriteLine($"Toast: {OneLine(message)}");
        }
    }
}
