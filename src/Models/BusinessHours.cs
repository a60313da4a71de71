/*
 * Holds one site's opening and closing times for a single weekday, tied to the site by its id.
 */
using System;

namespace DrameNex.Models
{
    public class BusinessHours
    {
        public int BusinessHoursId { get; set; }
        public int SiteId { get; set; }
        public int BusinessHoursWeekDay {get;set;}
        public TimeSpan BusinessHoursOpeningTime { get; set; }
        public TimeSpan BusinessHoursClosingTime { get; set; }
    }
}
