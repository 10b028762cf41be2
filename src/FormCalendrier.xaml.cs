/*
 * Colours a calendar with the working days of the planning person (Placode). Each day's colour
 * comes from its first and last planned start times. Tapping a date loads that day's planning and
 * replaces the main page with FormPlanning. The back button is disabled on this page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;

namespace DorneVel
{
    public partial class FormCalendrier : ContentPage
    {
        private ViewModelPlanning _viewmodel;


        /// <summary>
        /// Backing store for the public calendar property, which is set from the XAML control
        /// "cal1".
        /// </summary>
        Calendar _calendrier { get; set; }
        public Calendar calendar
        {
            get
            {
                return _calendrier;
            }
            set
            {
                _calendrier = value;

            }
        }
      

        public FormCalendrier(ViewModelPlanning vm)
        {
           
            InitializeComponent();
            _viewmodel = vm;
            calendar = this.FindByName<Calendar>("cal1");

            ClassDataBD mybd = new ClassDataBD();

            // Each returned entry stands for one working day, identified by its tickJour tick
            // count.
            IEnumerable<TELPLANNING> lsp = mybd.getJoursDeTravail(_viewmodel.Placode);

            foreach (TELPLANNING myp in lsp)
            {
                // The first and last plans of the day decide the colour, using only their start
                // hours.
                TELPLANNING Debut = mybd.getFirstPlan(_viewmodel.Placode, new DateTime(myp.tickJour));
                TELPLANNING fin = mybd.getLastPlan(_viewmodel.Placode, new DateTime(myp.tickJour));

                // Start hours before 13 count as morning. Example: first at 08:30 and last at
                // 11:00 is yellow, while 08:30 and 14:00 is blue. A first plan starting at 13:15
                // is pink whatever the last one is.
                if (Debut.DateDeb.Hour < 13)
                {
                    if (fin.DateDeb.Hour<13)
                    {
                        calendar.SpecialDates.Add(new SpecialDate(new DateTime(myp.tickJour).Date)
                        {
                            BackgroundColor = Color.FromRgb(254, 216, 1),
                            TextColor = Color.Black,
                            Selectable = true
                        });
                    }
                    else
                    {
                        calendar.SpecialDates.Add(new SpecialDate(new DateTime(myp.tickJour).Date)
                        {
                            BackgroundColor = Color.FromRgb(112, 146, 190),
                            TextColor = Color.White,
                            Selectable = true
                        });
                    }
                    

                }
                else
                {
                    calendar.SpecialDates.Add(new SpecialDate(new DateTime(myp.tickJour).Date)
                    {
                        BackgroundColor = Color.FromRgb(255, 174, 201),
                        TextColor = Color.White,
                        Selectable = true
                    });
                   
                }

             

            }
  

           

            // Today is then added in teal, after the working days.
            calendar.SpecialDates.Remove(new SpecialDate(System.DateTime.Now.Date));
            calendar.SpecialDates.Add(new SpecialDate(System.DateTime.Now.Date)
            {
                BackgroundColor = Color.Teal,
                TextColor = Color.White,
                Selectable = true
            });
            // The calendar is told about the changes once, after every entry has been added.
            calendar.RaiseSpecialDatesChanged();



        }

        public void DateClick(object sender, EventArgs e)
        {
            // SelectedDate is nullable, and Value is read directly, so this relies on the tap
            // having selected a date.
            _viewmodel.Date = ((Calendar)sender).SelectedDate.Value;
            _viewmodel.RempliPlanning(_viewmodel.Date, _viewmodel.Placode
                );
            Application.Current.MainPage = new FormPlanning(_viewmodel, _viewmodel.Placode);

        }

        /// <summary>
        /// Always returning true swallows the back press, so the user leaves only by choosing a
        /// date.
        /// </summary>
        protected override bool OnBackButtonPressed() 
        { 

                return true;

        }

    }
}
