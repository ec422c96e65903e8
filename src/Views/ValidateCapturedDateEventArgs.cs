using System;

namespace Zalraria.Views
{
    /// <summary>
    ///     Encapsulates the client assigned data that is used to check the date captured by user
    /// </summary>
    public class ValidateCapturedDateEventArgs : EventArgs
    {
        /// <summary>
        ///     Holds the logic if the date is valid. If the date is accepted, the property will contain the value TRUE.
        ///     If the date is not valid the property will contain the value FALSE (Default value).
        /// </summary>
        public bool DateIsValid { get; set; }

        /// <summary>
        ///     Date captured by the user
        /// </summary>
        public DateTime Date;

        /// <summary>
        ///     Message to be presented to the user in case the date is not valid.
        /// </summary>
        public string InvalidDateMessage { get; set; }
    }
}
