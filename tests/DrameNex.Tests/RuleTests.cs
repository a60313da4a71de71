/*
 * Tests the opening-hours messages, the great-circle distance and map-radius helpers, and the
 * residue colour assignment by calling the static utilities and comparing their results. The hours
 * tests build spans relative to the current clock and derive the weekday as an int from DayOfWeek,
 * so the expected text is also built from the same values rather than being fixed. The colour test
 * also reads a static list that the colour utility fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrameNex.Models;
using DrameNex.Utilities;
using Xamarin.Forms;
using Xunit;

namespace DrameNex.Tests
{
    /// <summary>
    /// xUnit runs test classes in the same named collection one after another, never in parallel,
    /// which matters because ColorUtil keeps static state.
    /// </summary>
    [Collection("App")]
    public class BusinessDaysUtilTests
    {
        // Spans are built a few minutes around now, so the rules are met whatever the time of the run.
        static readonly DateTime Now = DateTime.Now;
        /// <summary>
        /// DayOfWeek casts to 0 for Sunday through 6 for Saturday, the same numbering the spans
        /// use.
        /// </summary>
        static readonly int Today = (int)Now.DayOfWeek;

        static BusinessHours Span(int day, double fromMinutes, double toMinutes) => new BusinessHours
        {
            BusinessHoursWeekDay = day,
            BusinessHoursOpeningTime = Now.TimeOfDay.Add(TimeSpan.FromMinutes(fromMinutes)),
            BusinessHoursClosingTime = Now.TimeOfDay.Add(TimeSpan.FromMinutes(toMinutes))
        };

        /// <summary>
        /// The modulo lets callers pass Today + 1 or Today + 3 without wrapping first, so a
        /// Saturday start (6) gives Sunday (0) the next day.
        /// </summary>
        static BusinessHours Morning(int day) => new BusinessHours
        {
            BusinessHoursWeekDay = day % 7,
            BusinessHoursOpeningTime = new TimeSpan(8, 0, 0),
            BusinessHoursClosingTime = new TimeSpan(12, 0, 0)
        };

        /// <summary>
        /// The first five characters of the TimeSpan text are hours and minutes, so 08:00:00
        /// becomes 08:00.
        /// </summary>
        static string HhMm(TimeSpan t) => t.ToString().Substring(0, 5);

        [Fact]
        public void TodaysSpansGiveBeforeOpeningOpenAndBetweenSpans()
        {
            var later = Span(Today, 3, 6);
            Assert.Equal($"Abre hoje às {HhMm(later.BusinessHoursOpeningTime)}.", BusinessDaysUtil.FormatBusinessHoursToString(new List<BusinessHours> { later }));

            var open = Span(Today, -3, 3);
            Assert.Equal($"Aberto. Fecha às {HhMm(open.BusinessHoursClosingTime)}.", BusinessDaysUtil.FormatBusinessHoursToString(new List<BusinessHours> { open }));

            // The span that closed three minutes ago must be skipped, so the later span today
            // yields the closed-but-reopens message.
            var afternoon = Span(Today, 3, 6);
            Assert.Equal($"Fechado. Abre às {HhMm(afternoon.BusinessHoursOpeningTime)}.",
                BusinessDaysUtil.FormatBusinessHoursToString(new List<BusinessHours> { Span(Today, -6, -3), afternoon }));
        }

        [Fact]
        public void ClosedForTheDayNamesTheNextOpenDay()
        {
            var closedNow = Span(Today, -6, -3);
            // This is deliberately left unwrapped. Morning wraps it, and the weekday name is
            // looked up with the modulo applied.
            var tomorrow = Today + 1;
            Assert.Equal($"Fechado por hoje. Abre amanhã ({BusinessDaysUtil.GetWeekDayName(tomorrow % 7)}) às 08:00.",
                BusinessDaysUtil.FormatBusinessHoursToString(new List<BusinessHours> { closedNow, Morning(tomorrow) }));

            // With no span today and none tomorrow, the message names the weekday instead of
            // saying tomorrow.
            var inThreeDays = (Today + 3) % 7;
            Assert.Equal($"Fechado por hoje. Abre às 08:00 de {BusinessDaysUtil.GetWeekDayName(inThreeDays)}.",
                BusinessDaysUtil.FormatBusinessHoursToString(new List<BusinessHours> { Morning(inThreeDays) }));
        }

        [Fact]
        public void AWeekWithOneDayWrapsToThatDayNextWeek()
        {
            // With a single span on today's weekday, the search starting from today must come back
            // round to that same weekday.
            Assert.Equal($"Abre às 08:00 de {BusinessDaysUtil.GetWeekDayName(Today)}.",
                BusinessDaysUtil.GetNextOpenDay(new List<BusinessHours> { Morning(Today) }, Today));
            // An empty schedule yields an empty string rather than an exception.
            Assert.Equal("", BusinessDaysUtil.GetNextOpenDay(new List<BusinessHours>(), Today));
        }
    }

    [Collection("App")]
    public class HaversineAndColorTests
    {
        [Fact]
        public void HaversineGivesKilometresBetweenPoints()
        {
            // One degree of latitude is about 111.2 km on a 6371 km sphere.
            Assert.Equal(111.19, HaversineUtil.DistanceBetweenTwoPoints(0, 0, 1, 0), 1);
            // Santa Cruz do Sul to Venâncio Aires.
            Assert.Equal(25.4, HaversineUtil.DistanceBetweenTwoPoints(-29.7160, -52.4290, -29.6143, -52.1932), 0);
            // Identical points must give exactly zero, with no precision tolerance.
            Assert.Equal(0, HaversineUtil.DistanceBetweenTwoPoints(-29.7, -52.4, -29.7, -52.4));
        }

        [Fact]
        public void VisibleRadiusIsCentreToEdge()
        {
            var span = Xamarin.Forms.GoogleMaps.MapSpan.FromCenterAndRadius(new Xamarin.Forms.GoogleMaps.Position(-29.716, -52.429), Xamarin.Forms.GoogleMaps.Distance.FromKilometers(6));
            // The corners lie half the span's degrees on each side of the centre, so the region is
            // 6 km from the centre to its edge.
            var region = new Xamarin.Forms.GoogleMaps.VisibleRegion(
                new Xamarin.Forms.GoogleMaps.Position(-29.716 - span.LatitudeDegrees / 2, -52.429 - span.LongitudeDegrees / 2),
                new Xamarin.Forms.GoogleMaps.Position(-29.716 - span.LatitudeDegrees / 2, -52.429 + span.LongitudeDegrees / 2),
                new Xamarin.Forms.GoogleMaps.Position(-29.716 + span.LatitudeDegrees / 2, -52.429 - span.LongitudeDegrees / 2),
                new Xamarin.Forms.GoogleMaps.Position(-29.716 + span.LatitudeDegrees / 2, -52.429 + span.LongitudeDegrees / 2));
            Assert.Equal(6, HaversineUtil.GetMapVisibleRadius(region), 1);
        }

        [Fact]
        public void ResidueColoursRunFromFirstColourTowardsLastInListOrder()
        {
            var residues = Enumerable.Range(1, 4).Select(i => new SelectableResidue(i, "r" + i)).ToList();
            ColorUtil.AtributeResidueColors(residues);

            Assert.Equal(ColorUtil.FirstColor, residues[0].ItemColor);
            // The last of the four colours must have a red channel of 0.614 to three decimals.
            Assert.Equal(0.614, residues[3].ItemColor.R, 3);
            // Each neighbouring pair must have strictly less red and strictly more blue, so the
            // colours move monotonically along the list.
            Assert.True(residues.Zip(residues.Skip(1), (a, b) => a.ItemColor.R > b.ItemColor.R && a.ItemColor.B < b.ItemColor.B).All(x => x));
            // The static list filled by the call must hold the same residues in the same order.
            Assert.Equal(residues.Select(r => r.ResidueId), ColorUtil.residuesWithColors.Select(r => r.ResidueId));
        }
    }
}
