/*
 * Formats training-event times and free spots as Spanish text and groups scheduled events by day
 * for a grouped list. Day and month names use the es-MX culture. GetSortName gives each event's
 * day label, and FilterAndGroupByDate uses that label as the group key, so two events on the same
 * day share a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalraria.Models;
using Zalraria.Models.External;


namespace Zalraria.Extensions.Onboarding
{
    public static class TrainingEventExtensions
    {
        /// <summary>
        /// Used only where day or month names appear; the HH:mm parts format with the current
        /// culture.
        /// </summary>
        private static System.Globalization.CultureInfo Culture = new System.Globalization.CultureInfo("es-MX");

        public static string GetDisplayTime(this TrainingEvent evt)
        {
            if (evt.StartTime == null)
                return "TBD";

            var start = evt.StartTime.Value.ToString("HH:mm");
            // The end time is always 45 minutes after the start, so 09:30 shows "09:30-10:15".
            var end = evt.StartTime.Value.AddMinutes(45).ToString("HH:mm");
            return $"{start}-{end}";
        }

        public static string GetDisplayStartTime(this TrainingEvent evt)
        {
            if (evt.StartTime == null)
                return "TBD";

            // The escaped d keeps "de" literal, so output looks like "martes, 5 de marzo 18:00".
            var date = evt.StartTime.Value.ToString("dddd, d \\de MMMM", Culture);
            var time = evt.StartTime.Value.ToString("HH:mm");
            return $"{date} {time}";
        }

        public static string GetSortName(this TrainingEvent evt)
        {
            if (evt.StartTime == null)
                return "Por agendar";

            var date = evt.StartTime.Value;

            // "M" is the culture's month-day pattern.
            var time = date.ToString("M", Culture);
            // Dates are compared with the device's local today, giving "Hoy, …" today, "Mañana, …"
            // tomorrow and a full weekday date otherwise.
            if (DateTime.Today == date.Date)
                return $"Hoy, {time}";

            if (DateTime.Today.AddDays(1) == date.Date)
                return $"Mañana, {time}";

            return date.ToString("dddd, d \\de MMMM", Culture);
        }

        public static string GetDisplaySpots(this TrainingEvent evt)
        {
            if (evt.IsFull())
                return "Lleno";

            var totalSpots = evt.TotalSpots;
            var reservedSpots = evt.ReservedSpots;

            // With 10 total and 3 reserved this shows "7/10 disponibles".
            var remainningSpots = totalSpots - reservedSpots <= 0 ? 0 : totalSpots - reservedSpots;
            return $"{remainningSpots}/{totalSpots} disponibles";
        }

        public static bool IsFull(this TrainingEvent evt)
        {
            var totalSpots = evt.TotalSpots;
            var reservedSpots = evt.ReservedSpots;
            // A total of 0 counts as full.
            if (reservedSpots >= totalSpots)
                return true;

            return false;
        }

        public static IEnumerable<MvvmHelpersGrouping<string, TrainingEvent>> FilterAndGroupByDate(this IList<TrainingEvent> evts)
        {
            // Unscheduled events are dropped. GroupBy keeps keys in order of first appearance, so
            // after the OrderBy the groups follow start time.
            var grouped = evts.Where(evt => evt.StartTime != null).OrderBy(evt => evt.StartTime ).GroupBy(evt => evt.GetSortName()).Select(evtGroup =>
                {
                    var grupingEvent = new MvvmHelpersGrouping<string, TrainingEvent>(evtGroup.Key, evtGroup);
                    return grupingEvent;
                }).ToList();
            return grouped;
        }
    }
}
