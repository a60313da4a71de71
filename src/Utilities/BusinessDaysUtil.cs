/*
 * Builds a Portuguese status text for a place's opening hours at the current local time.
 * FormatBusinessHoursToString picks today's periods and reports whether the place is open, when it
 * closes, or when it opens next. When today has no more hours, it hands off to GetNextOpenDay,
 * which searches forward through the week and names the day with GetWeekDayName. Day numbers
 * follow DayOfWeek, with 0 for Sunday through 6 for Saturday.
 */
using DrameNex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameNex.Utilities
{
    public class BusinessDaysUtil
    {
        public static string FormatBusinessHoursToString(List<BusinessHours> hourList)
        {
            DateTime current = DateTime.Now;

            List<BusinessHours> businessToday = hourList.Where(b => b.BusinessHoursWeekDay == (int)current.DayOfWeek).ToList();

            if (businessToday.Count > 0)
            {
                // Treats the first period as today's earliest opening and the last as the latest
                // closing, so today's entries must be in time order.
                if (current.TimeOfDay < businessToday[0].BusinessHoursOpeningTime)
                {
                    // TimeSpan.ToString cut to five characters gives "hh:mm", so 08:30:00 becomes
                    // "08:30".
                    return "Abre hoje às " + businessToday[0].BusinessHoursOpeningTime.ToString().Substring(0, 5) + ".";
                }
                else if (current.TimeOfDay > businessToday[businessToday.Count - 1].BusinessHoursClosingTime)
                {
                    return "Fechado por hoje. " + GetNextOpenDay(hourList, (int)current.DayOfWeek);
                }

                // Inside a period, the text gives its closing time; in a gap, it gives the next
                // opening. For example, with 08:00–12:00 and 14:00–18:00 at 13:00, the second
                // period matches and the result is "Fechado. Abre às 14:00."
                for (int i = 0; i < businessToday.Count; i++)
                {
                    if (businessToday[i].BusinessHoursOpeningTime < current.TimeOfDay && current.TimeOfDay < businessToday[i].BusinessHoursClosingTime)
                    {
                        return "Aberto. Fecha às " + businessToday[i].BusinessHoursClosingTime.ToString().Substring(0, 5) + ".";
                    }
                    else if (current.TimeOfDay < businessToday[i].BusinessHoursOpeningTime)
                    {
                        return "Fechado. Abre às " + businessToday[i].BusinessHoursOpeningTime.ToString().Substring(0, 5) + ".";
                    }
                }
            }
            else
            {
                return "Fechado por hoje. " + GetNextOpenDay(hourList, (int)current.DayOfWeek);
            }
            return "return";
        }

        /// <summary>
        /// Starts at the next day and wraps Saturday (6) to Sunday (0). The loop runs seven times,
        /// so the current weekday itself is checked last. For example, on Friday (5) with hours
        /// only on Monday, it checks 6, then 0, then 1, and returns "Abre às … de segunda-feira."
        /// </summary>
        public static string GetNextOpenDay(List<BusinessHours> hourList, int currentDay)
        {
            int weekDay = currentDay + 1;

            if (weekDay > 6)
            {
                weekDay = 0;
            }

            for (int i = 0; i < 7; i++)
            {
                List<BusinessHours> nextDay = hourList.Where(b => b.BusinessHoursWeekDay == weekDay).ToList();
                if (nextDay.Count > 0)
                {
                    string time = nextDay[0].BusinessHoursOpeningTime.ToString().Substring(0, 5);

                    // The modulo wraps Saturday to Sunday, so a Sunday opening found on a Saturday
                    // is reported as "amanhã".
                    if (nextDay[0].BusinessHoursWeekDay == (currentDay + 1) % 7)
                    {
                        return "Abre amanhã (" + GetWeekDayName(nextDay[0].BusinessHoursWeekDay) + ") às " + time + ".";
                    }
                    else
                    {
                        return "Abre às " + time + " de " + GetWeekDayName(nextDay[0].BusinessHoursWeekDay) + ".";
                    }
                }

                weekDay++;
                if (weekDay > 6)
                {
                    weekDay = 0;
                }
            }
            // Returns an empty string when the list has no hours on any day.
            return "";
        }

        public static string GetWeekDayName(int day)
        {
            switch (day)
            {
                case 0:
                    return "domingo";

                case 1:
                    return "segunda-feira";

                case 2:
                    return "terça-feira";

                case 3:
                    return "quarta-feira";

                case 4:
                    return "quinta-feira";

                case 5:
                    return "sexta-feira";

                case 6:
                    return "sábado";

                default:
                    // Any number outside 0–6 gets this text instead of a day name.
                    return "Error";
            }
        }
    }
}
