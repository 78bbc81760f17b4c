// Stand-in for Plugin.Toast (Plugin.Toast): shows each toast by printing it to the console and records it in CrossToastPopUp.Shown.
using System;
using System.Collections.Generic;
using Plugin.Toast.Abstractions;

namespace Plugin.Toast.Abstractions
{
    public enum ToastLength { Short, Long }

    public interface IToastPopUp
    {
        void ShowToastMessage(string message, ToastLength length = ToastLength.Short);
        void ShowToastError(string message, ToastLength length = ToastLength.Short);
        void ShowToastWarning(string message, ToastLength length = ToastLength.Short);
    }
}

namespace Plugin.Toast
{
    public static class CrossToastPopUp
    {
        /// <summary>Every toast shown so far: Kind is "Message", "Error" or "Warning".</summary>
        public static List<(string Kind, string Message, ToastLength Length)> Shown { get; } = new List<(string, string, ToastLength)>();

        public static IToastPopUp Current { get; } = new ConsoleToastPopUp();

        class ConsoleToastPopUp : IToastPopUp
        {
            public void ShowToastMessage(string message, ToastLength length = ToastLength.Short) => Show("Message", message, length);
            public void ShowToastError(string message, ToastLength length = ToastLength.Short) => Show("Error", message, length);
            public void ShowToastWarning(string message, ToastLength length = ToastLength.Short) => Show("Warning", message, length);

            /// <summary>
            /// The length only goes into Shown and never reaches the console line; the plugin's
            /// native toast uses it to set how long the message stays on screen.
            /// </summary>
            static void Show(string kind, string message, ToastLength length)
            {
                lock (Shown) Shown.Add((kind, message, length));
                Console.WriteLine($"[Toast {kind}] {message}");
            }
        }
    }
}
