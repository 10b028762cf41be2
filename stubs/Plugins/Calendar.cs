// Stand-in for XamForms.Controls.Calendar: a month view built from plain Xamarin.Forms Buttons and a Label.
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace XamForms.Controls
{
    /// <summary>A date shown with its own colours; two special dates are equal when their dates are.</summary>
    public class SpecialDate
    {
        public SpecialDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }
        public Color BackgroundColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public bool Selectable { get; set; } = true;

        public override bool Equals(object obj)
        {
            var other = obj as SpecialDate;
            return other != null && other.Date.Date == Date.Date;
        }

        public override int GetHashCode() => Date.Date.GetHashCode();
    }

    /// <summary>
    /// Shows the month of SelectedDate: a row "&lt;", month label ("MM/yyyy"), "&gt;", then one button per day
    /// (special dates get " *" after the day number). Tapping a day sets SelectedDate and raises DateClicked.
    /// </summary>
    public class Calendar : ContentView
    {
        private DateTime? selectedDate;
        private DateTime shownMonth;
        private List<SpecialDate> specialDates = new List<SpecialDate>();

        public Calendar()
        {
            selectedDate = DateTime.Today;
            shownMonth = FirstOfMonth(DateTime.Today);
            Redraw();
        }

        /// <summary>Raised, with the calendar as sender, when a day is tapped.</summary>
        public event EventHandler DateClicked;

        public DateTime? SelectedDate
        {
            get => selectedDate;
            set
            {
                selectedDate = value;
                if (value.HasValue)
                    shownMonth = FirstOfMonth(value.Value);
                OnPropertyChanged();
                Redraw();
            }
        }

        public List<SpecialDate> SpecialDates
        {
            get => specialDates;
            set
            {
                specialDates = value ?? new List<SpecialDate>();
                OnPropertyChanged();
                Redraw();
            }
        }

        /// <summary>Redraws the month after SpecialDates was changed in place.</summary>
        public void RaiseSpecialDatesChanged()
        {
            Redraw();
        }

        private static DateTime FirstOfMonth(DateTime d) => new DateTime(d.Year, d.Month, 1);

        private void ShowMonth(int offset)
        {
            shownMonth = shownMonth.AddMonths(offset);
            Redraw();
        }

        private void Redraw()
        {
            var previous = new Button { Text = "<" };
            previous.Clicked += (s, e) => ShowMonth(-1);
            var next = new Button { Text = ">" };
            next.Clicked += (s, e) => ShowMonth(1);
            var title = new Label
            {
                Text = shownMonth.ToString("MM/yyyy", CultureInfo.InvariantCulture),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            header.Children.Add(previous);
            header.Children.Add(title);
            header.Children.Add(next);

            var days = new Grid();
            for (int c = 0; c < 7; c++)
                days.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Weeks start on Monday.
            int column = ((int)shownMonth.DayOfWeek + 6) % 7;
            int row = 0;
            int count = DateTime.DaysInMonth(shownMonth.Year, shownMonth.Month);
            for (int day = 1; day <= count; day++)
            {
                days.Children.Add(DayButton(shownMonth.AddDays(day - 1)), column, row);
                if (++column == 7)
                {
                    column = 0;
                    row++;
                }
            }

            var page = new StackLayout();
            page.Children.Add(header);
            page.Children.Add(days);
            Content = page;
        }

        private Button DayButton(DateTime date)
        {
            var special = specialDates.Find(sd => sd != null && sd.Date.Date == date);
            var button = new Button { Text = date.Day.ToString(CultureInfo.InvariantCulture) };
            if (special != null)
            {
                button.Text += " *";
                button.BackgroundColor = special.BackgroundColor;
                button.TextColor = special.TextColor;
                button.IsEnabled = special.Selectable;
            }
            if (selectedDate.HasValue && selectedDate.Value.Date == date)
                button.BorderWidth = 2;

            button.Clicked += (s, e) =>
            {
                SelectedDate = date;
                DateClicked?.Invoke(this, EventArgs.Empty);
            };
            return button;
        }
    }
}

namespace XamForms.Controls.Droid
{
    /// <summary>The Android renderer's start-up hook; nothing to set up here.</summary>
    public static class Calendar
    {
        public static void Init() { }
    }
}
