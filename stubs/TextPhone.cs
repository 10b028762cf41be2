// Stand-in for the phone's screen, touch, NFC reader and alarm clock, in text: prints the page shown and reads what the
// person does, one command a line. It stands in for the device and Forms' Android renderer, nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Nfc;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Stubs
{
    public class TextPhone
    {
        /// <summary>How long background work is given to settle before the screen is printed.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromSeconds(1);

        readonly FormsApplicationActivity activity;
        List<(string text, Action action)> tappables = new List<(string, Action)>();
        List<object> views = new List<object>();

        /// <summary>Starts the activity on the stand-in host.</summary>
        public TextPhone(FormsApplicationActivity activity)
        {
            this.activity = activity;
            Host.Start(activity);
        }

        /// <summary>Reads commands until "quit" or the end of input, printing the screen after the start and after each.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.Write(Screen());
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
                output.Write(Do(line));
            Host.Stop();
        }

        /// <summary>Runs one command as the person would, and answers the screen once the app has settled.</summary>
        public string Do(string command)
        {
            var words = command.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var said = "";
            Host.UserInteraction();
            switch (words[0])
            {
                case "tap":
                    said = Tap(rest);
                    break;
                case "type":
                case "pick":
                    var parts = rest.Split(new[] { ' ' }, 2);
                    int.TryParse(parts[0], out var n);
                    var view = n >= 1 && n <= views.Count ? views[n - 1] : null;
                    var value = parts.Length > 1 ? parts[1] : "";
                    // Typing sets Text at once on the main thread, so no focus or Completed event
                    // is raised, unlike a person typing into a real Entry through the Android
                    // renderer.
                    if (words[0] == "type" && view is InputView input)
                        Host.Main.Send(() => input.Text = value);
                    else if (words[0] == "pick" && view is Picker picker && int.TryParse(value, out var index))
                        Host.Main.Send(() => picker.SelectedIndex = index);
                    else
                        said = "nothing to " + words[0] + " at " + parts[0] + "\n";
                    break;
                case "yes":
                case "no":
                case "ok":
                    var alert = activity.Alerts.FirstOrDefault();
                    if (alert == null)
                        said = "no alert to answer\n";
                    else
                        Host.Main.Send(() =>
                        {
                            activity.Alerts.Remove(alert);
                            alert.Result.TrySetResult(words[0] == "yes");
                        });
                    break;
                case "back":
                    Host.Main.Send(Back);
                    break;
                case "scan":
                    // The extra holds a raw byte array, whereas Android puts an array of
                    // NdefMessage objects under EXTRA_NDEF_MESSAGES and also adds the tag under
                    // EXTRA_TAG for this action.
                    Host.NewIntent(new Intent(NfcAdapter.ActionTechDiscovered).PutExtra(NfcAdapter.ExtraNdefMessages, NdefBytes(words.Length > 1 ? words[1] : null)));
                    break;
                case "alarm":
                    Host.FireAlarms();
                    break;
                case "wait":
                    double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds);
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case "screen":
                    break;
                default:
                    said = "unknown command: " + command + "\n";
                    break;
            }
            return said + Screen();
        }

        string Tap(string what)
        {
            var target = int.TryParse(what, out var n) && n >= 1 && n <= tappables.Count ? tappables[n - 1]
                : tappables.FirstOrDefault(t => t.text == what);
            if (target.action == null && what != "")
                target = tappables.FirstOrDefault(t => t.text.Contains(what));
            if (target.action == null)
                return "nothing to tap: " + what + "\n";
            Host.Main.Send(target.action);
            return "";
        }

        void Back()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup == null)
                activity.BackPressed();
            else if (!popup.SendBackButtonPressed())
                PopupNavigation.Instance.PopAllAsync();
        }

        /// <summary>An NDEF message of one well-known text record (UTF-8, language "fr"), or of one empty record when there is no text.</summary>
        static byte[] NdefBytes(string text)
        {
            if (text == null)
                return new byte[] { 0xD0, 0, 0 };
            var payload = new byte[] { 2, (byte)'f', (byte)'r' }.Concat(Encoding.UTF8.GetBytes(text)).ToArray();
            var length = BitConverter.GetBytes(payload.Length).Reverse();
            return new byte[] { 0xC1, 1 }.Concat(length).Concat(new[] { (byte)'T' }).Concat(payload).ToArray();
        }

        /// <summary>The screen once the app has settled: the page shown, its visible views in layout order, then the alerts not yet answered.</summary>
        public string Screen()
        {
            // A fixed sleep takes the place of the device's own timing, so work that outlasts
            // Settle only shows on a later screen.
            Thread.Sleep(Settle);
            var screen = new StringBuilder();
            Host.Main.Send(() =>
            {
                tappables = new List<(string, Action)>();
                views = new List<object>();
                Page page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? activity.CurrentPage;
                screen.Append("== ").Append(page?.GetType().Name).Append(" ==\n");
                if (page is ContentPage content && content.Content != null)
                    foreach (var line in Lines(content.Content))
                        screen.Append(line).Append('\n');
                foreach (var alert in activity.Alerts)
                    screen.Append("ALERT ").Append(alert.Title).Append(": ").Append(alert.Message)
                        .Append(alert.Accept == null ? "" : " [" + alert.Accept + "]").Append(" [").Append(alert.Cancel).Append("]\n");
            });
            return screen.ToString();
        }

        string Number(string text, Action action, object view)
        {
            tappables.Add((text, action));
            views.Add(view);
            return "[" + tappables.Count + "] " + text;
        }

        IEnumerable<string> Lines(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        yield return label.Text;
                    break;
                case Button button:
                    yield return Number(button.Text, () => { if (button.IsEnabled) ((IButtonController)button).SendClicked(); }, button) + (button.IsEnabled ? "" : " (disabled)");
                    break;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as SearchBar)?.Placeholder ?? (input as Editor)?.Placeholder;
                    yield return Number(string.IsNullOrEmpty(input.Text) ? "(" + placeholder + ")" : input.Text, () => { }, input);
                    break;
                case Picker picker:
                    yield return Number(picker.SelectedIndex < 0 ? "" : picker.Items[picker.SelectedIndex], () => { }, picker) + " (" + string.Join(" | ", picker.Items) + ")";
                    break;
                // A switch is printed but gets no number, so no command toggles it as a touch
                // would on a device.
                case Switch toggle:
                    yield return toggle.IsToggled ? "(on)" : "(off)";
                    break;
                case Image image:
                    var tap = image.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                        yield return Number("(image)", () => tap.SendTapped(image), image);
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        yield return "(busy)";
                    break;
                case ProgressBar progress:
                    yield return "(progress " + Math.Round(progress.Progress * 100) + " %)";
                    break;
                case ListView list:
                    foreach (var line in Rows(list))
                        yield return line;
                    break;
                default:
                    foreach (var child in element.LogicalChildren)
                        foreach (var line in Lines(child))
                            yield return line;
                    break;
            }
        }

        IEnumerable<string> Rows(ListView list)
        {
            ITemplatedItemsList<Cell> items = list.TemplatedItems;
            var groups = list.IsGroupingEnabled ? Enumerable.Range(0, items.Count).Select(g => items.GetGroup(g)).ToList() : new List<ITemplatedItemsList<Cell>> { items };
            for (var g = 0; g < groups.Count; g++)
            {
                if (list.IsGroupingEnabled)
                {
                    var key = string.Join(" | ", CellTexts(groups[g].HeaderContent));
                    yield return "-- " + (key != "" ? key : ((BindableObject)groups[g]).BindingContext?.GetType().GetProperty("Key")?.GetValue(((BindableObject)groups[g]).BindingContext)) + " --";
                }
                for (var i = 0; i < groups[g].Count; i++)
                {
                    var (group, index, cell) = (g, i, groups[g][i]);
                    var row = Number("", () => list.NotifyRowTapped(group, index, cell), cell);
                    var number = tappables.Count - 1;
                    var texts = CellTexts(cell).ToList();
                    tappables[number] = (string.Join(" | ", texts.Where(t => !t.StartsWith("["))), tappables[number].action);
                    yield return row + string.Join(" | ", texts);
                }
            }
        }

        IEnumerable<string> CellTexts(Cell cell)
        {
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    foreach (var line in Lines(viewCell.View))
                        yield return line;
                    break;
                case TextCell textCell:
                    if (!string.IsNullOrEmpty(textCell.Text))
                        yield return textCell.Text;
                    if (!string.IsNullOrEmpty(textCell.Detail))
                        yield return textCell.Detail;
                    break;
            }
            if (cell != null)
                foreach (var action in cell.ContextActions)
                    yield return Number(action.Text, () => ((IMenuItemController)action).Activate(), action);
        }
    }
}
