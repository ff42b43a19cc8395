// Stand-in for Android.App.AlertDialog and its Builder: the screen is standard output, so a
// shown dialog is printed with its title, message and buttons.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public class AlertDialog
    {
        readonly List<string> _buttons = new List<string>();
        string _title;
        string _message;

        AlertDialog()
        {
        }

        public void SetTitle(string title) => _title = title;

        public void SetMessage(string message) => _message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => _buttons.Add(text);

        public void Show() => Console.WriteLine($"[dialog] {_title}: {_message} [{string.Join("] [", _buttons)}]");

        public class Builder
        {
            public Builder(Context context)
            {
            }

            public AlertDialog Create() => new AlertDialog();
        }
    }
}
