// Stand-in for the Android dialogs Xamarin.Forms' platform opens for Page.DisplayAlert and
// Page.DisplayActionSheet: the pages send them through MessagingCenter once they are platform-enabled;
// each stays open on the screen until answered. A long-pressed list row's context actions open here too.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidStandIn
{
    internal sealed class Popup
    {
        public string Kind;
        public string Title;
        public string Message;
        public readonly List<string> Buttons = new List<string>();
        public AlertArguments Alert;
        public ActionSheetArguments Sheet;
        public System.Action<string> Picked;
        public DatePicker DatePicker;

        public IEnumerable<string> Lines()
        {
            yield return "--- " + Kind + " ---";
            if (!string.IsNullOrEmpty(Title))
                yield return ScreenView.Clean(Title);
            if (!string.IsNullOrEmpty(Message))
                yield return ScreenView.Clean(Message);
            if (Kind == "alert")
                yield return string.Join(" ", Buttons.Select(b => "[" + b + "]"));
            else
                foreach (var b in Buttons)
                    yield return "[" + b + "]";
        }

        // The dialog's button (one of Buttons) was pressed; its answer goes back to the awaiting page.
        public void Answer(string button)
        {
            if (Alert != null)
                Alert.SetResult(button == Alert.Accept);
            else if (Sheet != null)
                Sheet.SetResult(button);
            else
                Picked(button);
        }

        // Android's back key cancels a dialog.
        public void Cancel()
        {
            if (DatePicker != null)
                Popups.SetFocused(DatePicker, false);
            else if (Alert != null)
                Alert.SetResult(false);
            else if (Sheet != null)
                Sheet.SetResult(Sheet.Cancel);
        }
    }

    internal sealed class Popups
    {
        readonly List<Popup> open = new List<Popup>();

        public void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var popup = new Popup { Kind = "alert", Title = args.Title, Message = args.Message, Alert = args };
                if (args.Accept != null)
                    popup.Buttons.Add(args.Accept);
                if (args.Cancel != null)
                    popup.Buttons.Add(args.Cancel);
                Open(popup);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var popup = new Popup { Kind = "action sheet", Title = args.Title, Sheet = args };
                if (args.Buttons != null)
                    popup.Buttons.AddRange(args.Buttons.Where(b => b != null));
                if (args.Destruction != null)
                    popup.Buttons.Add(args.Destruction);
                if (args.Cancel != null)
                    popup.Buttons.Add(args.Cancel);
                Open(popup);
            });
        }

        // Xamarin.Forms' Android date picker opens its date dialog when the picker asks for the focus
        // (DatePicker.Focus(), also for a hidden picker); the dialog gives the focus back when it closes.
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<DatePicker, object> watched = new System.Runtime.CompilerServices.ConditionalWeakTable<DatePicker, object>();

        public void Watch(DatePicker picker)
        {
            if (watched.TryGetValue(picker, out _))
                return;
            watched.Add(picker, null);
            picker.FocusChangeRequested += (sender, args) =>
            {
                if (args.Focus)
                {
                    SetFocused(picker, true);
                    Open(new Popup { Kind = "date picker", Message = picker.Date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture), DatePicker = picker });
                }
                else
                {
                    lock (open)
                        open.RemoveAll(p => p.DatePicker == picker);
                    SetFocused(picker, false);
                }
                args.Result = true;
            };
        }

        // The date the user sets in the open dialog; closing it unfocuses the picker.
        public void SetDate(Popup dialog, System.DateTime date)
        {
            Close(dialog);
            ((IElementController)dialog.DatePicker).SetValueFromRenderer(DatePicker.DateProperty, date);
            SetFocused(dialog.DatePicker, false);
        }

        internal static void SetFocused(DatePicker picker, bool focused)
        {
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }

        public void Open(Popup popup)
        {
            lock (open)
                open.Add(popup);
        }

        // Oldest first: the last one is on top.
        public List<Popup> Showing()
        {
            lock (open)
                return open.ToList();
        }

        public void Close(Popup popup)
        {
            lock (open)
                open.Remove(popup);
        }
    }
}
