/*
 * Lets a user type a date into separate day, month and year entries, checks it as they type, and
 * enables the accept button only once it passes. Text-change handlers move focus between entries
 * and call DateIsValid. DateIsValid runs empty, day-range, month-range and pattern checks, then
 * lets an OnValidateCapturedDate subscriber reject the date. A successful check gives the button
 * the active style and attaches the click handler. The click validates again, passes the DateTime
 * to GetDateCaptured and closes the popup.
 */
using System;
using System.Windows.Input;
using Zalraria.Services.Popup;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Convert;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerView : ContentView
    {
        /// <summary>
        /// Matched against the text built as day/month/year from the three entries; it limits days
        /// per month and allows February 29 only in some years.
        /// </summary>
        private const string DateValidRegEx = @"(^(((0[1-9]|1[0-9]|2[0-8])[\/](0[1-9]|1[012]))|((29|30|31)[\/](0[13578]|1[02]))|((29|30)[\/](0[4,6,9]|11)))[\/](19|[2-9][0-9])\d\d$)|(^29[\/]02[\/](19|[2-9][0-9])(00|04|08|12|16|20|24|28|32|36|40|44|48|52|56|60|64|68|72|76|80|84|88|92|96)$)";
        /// <summary>
        /// Set while Handle_TextChanged runs, so that any TextChanged raised by its own focus moves
        /// and validation is ignored rather than handled inside it.
        /// </summary>
        private bool runEventHandle_TextChanged;

        public DatePickerView()
        {
            InitializeComponent();

            // Starting from empty strings rather than null lets the Length and Trim calls in the
            // handlers work before anything is typed.
            Entry_Day.Text = string.Empty;
            Entry_Month.Text = string.Empty;
            Entry_Year.Text = string.Empty;

            SetLabelError();
        }
        
        /// <summary>
        /// Receives the captured DateTime as its parameter when the accept button is clicked and
        /// CanExecute(null) returns true.
        /// </summary>
        public ICommand GetDateCaptured { get; set; }

        /// <summary>
        /// A subscriber can reject a date that passed the format checks by leaving DateIsValid
        /// false; its InvalidDateMessage is then shown as the error.
        /// </summary>
        public event EventHandler<ValidateCapturedDateEventArgs> OnValidateCapturedDate;

        public void Initialize(DateTime dateNull, DateTime dateInitial)
        {
            // dateNull is the caller's marker for "no date"; a matching dateInitial leaves the
            // entries empty.
            if (!dateInitial.Equals(dateNull))
            {
                var day = dateInitial.Day;
                var month = dateInitial.Month;

                // Pads to two digits to fit the dd/mm pattern, e.g. day 5 becomes "05" while 12
                // stays "12".
                Entry_Day.Text = day < 10 ? string.Format("0{0}", day) : day.ToString();
                Entry_Month.Text = month < 10 ? string.Format("0{0}", month) : month.ToString();
                Entry_Year.Text = dateInitial.Year.ToString();
            }

            SetLabelError();

            // Focuses the day entry after the first layout; the handler then detaches itself.
            LayoutChanged += Handle_LayoutChanged;
        }

        public void SetTitleView(string msg = "")
        {
            if (string.IsNullOrWhiteSpace(msg))
            {
                this.LabelTitleView.IsVisible = false;
                return;
            }

            this.LabelTitleView.Text = msg;
            this.LabelTitleView.IsVisible = true;
        }

        private void SetLabelError(string msg = "")
        {
            if (string.IsNullOrWhiteSpace(msg))
            {
                this.LabelFormatErrorMessage.IsVisible = false;
                return;
            }

            this.LabelFormatErrorMessage.Text = msg;
            this.LabelFormatErrorMessage.IsVisible = true;
        }

        private bool DateIsValid()
        {
            // The button is reset to inactive first, so every early return below leaves it
            // inactive.
            var buttonStyleInactive = (Style)Application.Current.Resources["InactiveButton_Primary"];
            if (!Button_Accept.Style.Equals(buttonStyleInactive))
                Button_Accept.Style = buttonStyleInactive;

            if (string.IsNullOrWhiteSpace(Entry_Day.Text) ||
                string.IsNullOrWhiteSpace(Entry_Month.Text) ||
                string.IsNullOrWhiteSpace(Entry_Year.Text))
                return false;

            // Range checks run before the pattern so their more specific messages win, e.g. day 31
            // with month 04 reports that month 04 has 30 days instead of the general format
            // message.
            if (!IsDayValidInRange())
                return false;

            if (!IsMonthValidInRange())
                return false;

            var str_dateFormat = string.Format("{0}/{1}/{2}", Entry_Day.Text, Entry_Month.Text, Entry_Year.Text);
            // With the 250 ms timeout, a match that runs longer throws instead of blocking the UI.
            var is_dateFormat = System.Text.RegularExpressions.Regex.IsMatch(str_dateFormat, DateValidRegEx, System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            if (!is_dateFormat)
            {
                SetLabelError("Formato correcto: dd/mm/yyyy. Verifica el año, mes y día");
                return false;
            }

            if (OnValidateCapturedDate != null)
            {
                // The entries are parsed with ToInt16, e.g. "07", "03" and "2024" give 7 March
                // 2024.
                var validationArgs = new ValidateCapturedDateEventArgs
                {
                    Date = new DateTime(ToInt16(Entry_Year.Text),
                                        ToInt16(Entry_Month.Text),
                                        ToInt16(Entry_Day.Text))
                };

                OnValidateCapturedDate(this, validationArgs);
                if (!validationArgs.DateIsValid)
                {
                    SetLabelError(validationArgs.InvalidDateMessage);
                    return false;
                }
            }

            Button_Accept.Style = (Style)Application.Current.Resources["ActiveButton_Primary"];

            SetLabelError();

            // Removing before adding keeps a single subscription, however often validation
            // succeeds.
            Button_Accept.Clicked -= Handle_Clicked;
            Button_Accept.Clicked += Handle_Clicked;

            return true;
        }

        private void Handle_LayoutChanged(object sender, EventArgs e)
        {
            Entry_Day.Focus();

            LayoutChanged -= Handle_LayoutChanged;
        }

        /// <summary>
        /// Detaches itself first, so repeated clicks do not run it again while it awaits. If the
        /// new validation fails, the handler stays detached until DateIsValid succeeds again.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            Button_Accept.Clicked -= Handle_Clicked;

            if (!DateIsValid()) 
                return;

            if (this.GetDateCaptured != null &&
                this.GetDateCaptured.CanExecute(null))
            {
                this.GetDateCaptured.Execute(new DateTime(ToInt16(Entry_Year.Text),
                                                          ToInt16(Entry_Month.Text),
                                                          ToInt16(Entry_Day.Text)));
            }
            
            await Locator.Instance.Resolve<IPopupService>().ClosePopup();
        }

        private void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            var et = (Entry)sender;

            // A single digit is padded when the entry loses focus, e.g. "7" becomes "07"; other
            // lengths are left as they are.
            if (et.Text.Trim().Length == 1)
            {
                et.Text = string.Format("0{0}", et.Text.Trim());
            }
        }

        private void Year_Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetLabelError();

            var et = (Entry)sender;
            // The full check runs only once the year has four characters.
            if (et.Text.Length == 4)
            {
                DateIsValid();
            }

            // Clearing the whole year sends focus back to the month entry.
            if (e.OldTextValue?.Length > 0 &&
               e.NewTextValue.Length == 0)
            {
                Entry_Month.Focus();
                DateIsValid();
            }
        }

        private void Handle_Focused(object sender, FocusEventArgs e)
        {
        }
        
        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (runEventHandle_TextChanged) return;
            runEventHandle_TextChanged = true;

            SetLabelError();

            // Two characters complete a day or a month, so focus moves from day to month and from
            // month to year, and the date is checked again.
            if (e.NewTextValue.Length > 1)
            {
                if (sender.Equals(Entry_Day))
                    Entry_Month.Focus();

                if (sender.Equals(Entry_Month))
                    Entry_Year.Focus();

                DateIsValid();
            }

            if (e.OldTextValue?.Length > 0 &&
               e.NewTextValue.Length == 0)
            {
                // Clearing the month returns focus to the day; clearing the day moves focus
                // nowhere.
                if (sender.Equals(Entry_Month))
                {
                    Entry_Day.Focus();
                    DateIsValid();
                }
            }

            runEventHandle_TextChanged = false;
        }

        private bool IsDayValidInRange()
        {
            if (string.IsNullOrWhiteSpace(Entry_Day.Text))
            {
                return false;
            }

            var msg = string.Empty;
            var day = ToInt16(Entry_Day.Text);

            // The month's length is checked only when the day is above 28 and a month has been
            // entered.
            if (day < 1)
                msg = "El dia no puede ser menor a 01";
            else if (day > 28 && Entry_Month.Text.Trim().Length > 0)
            {
                var month = ToInt16(Entry_Month.Text);
                switch (month)
                {
                    case 4:
                    case 6:
                    case 9:
                    case 11:
                        if (day > 30)
                            msg = string.Format("El mes {0} tiene 30 días", Entry_Month.Text);
                        break;

                    case 2:
                        // February is judged only once the year has four characters, so a partial
                        // year passes this check.
                        if (Entry_Year.Text.Length != 4)
                            break;

                        // Gregorian rule: century years are leap only when divisible by 400, so
                        // 1900 is not a leap year here even though the regex accepts it.
                        var year = ToInt16(Entry_Year.Text);
                        var isBisiesto = year % 4 == 0 && (year % 100 != 0 || year % 400 == 0);
                        // Example: for 29/02/2100, 2100 is divisible by 100 but not by 400, so the
                        // message says the month has 28 days.
                        if (isBisiesto && day > 29)
                        {
                            msg = string.Format("El mes {0} tiene 29 días", Entry_Month.Text);
                            break;
                        }

                        if (!isBisiesto && day > 28)
                            msg = string.Format("El mes {0} tiene 28 días", Entry_Month.Text);
                        break;

                    default:
                        if (day > 31)
                            msg = string.Format("El mes {0} tiene 31 días", Entry_Month.Text);
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(msg))
            {
                SetLabelError(msg);
                return false;
            }

            return true;
        }

        private bool IsMonthValidInRange()
        {
            if (string.IsNullOrWhiteSpace(Entry_Month.Text))
            {
                return false;
            }

            var month = ToInt16(Entry_Month.Text);
            // Values outside 1 to 12, such as 00 or 13, show the range message.
            if (month < 1 || month > 12)
            {
                SetLabelError("El mes tiene valores entre 01 y 12");
                return false;
            }

            return true;
        }
    }
}
