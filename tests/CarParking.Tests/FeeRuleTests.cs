/*
 * Prices of the parking fee rules: each rule is read from its FeeRuleData JSON the way
 * CalculateFee reads it and priced for stays worked out by hand, including the stays without a
 * daily cap, the discount hours of the day rules, stays a month apart, a past entry date for the
 * windowed per-visit rule, and the band rules priced twice on the same object.
 */
using System.Globalization;
using System.Text.Json;
using CarParking.Comm.Extension;
using CarParking.DAL;
using CarParking.DAL.Entity;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// Each case builds a rule straight from JSON, calls its pricing method and compares with an
    /// amount worked by hand; the comments give that arithmetic.
    /// </summary>
    public class FeeRuleTests
    {
        /// <summary>
        /// Default System.Text.Json options match names case-sensitively, so each JSON key below
        /// must be spelled exactly as the rule's property or JSON name, or that value keeps its
        /// default.
        /// </summary>
        private static T Rule<T>(string json) => JsonSerializer.Deserialize<T>(json);

        /// <summary>
        /// Parses minute-precise times with the invariant culture, so the InlineData strings read
        /// the same on any machine.
        /// </summary>
        private static DateTime At(string time) => DateTime.ParseExact(time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

        /// <summary>
        /// Tuesday 2024-03-05 at 09:00, the entry for most stays; it lies inside the 08:00 to 12:00
        /// bands of the band rules.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 3, 5, 9, 0, 0);

        /// <summary>
        /// With freeMinute 15 the stay counts in seconds: 852 s (14 min 12 s) is free and 906 s (15
        /// min 6 s) pays the single 5; a discount hour comes off first, so 4500 s leaves exactly 15
        /// minutes and is free while 4560 s leaves 16 and pays.
        /// </summary>
        [Theory]
        [InlineData(852, 0, 0)]
        [InlineData(906, 0, 5)]
        [InlineData(4500, 1, 0)]
        [InlineData(4560, 1, 5)]
        public void NumChargesOnceAfterTheFreeAndDiscountTime(int seconds, double discountHour, int expected)
        {
            var rule = Rule<FeeByNum>("""{"freeMinute":15,"payMoney":5}""");
            Assert.Equal(expected, rule.getMoney(Day, Day.AddSeconds(seconds), false, discountHour));
        }

        /// <summary>
        /// Each 120-minute stay pays a single FirstMoney 5 when its entry lies in the first window
        /// and SecondMoney 10 otherwise; a window from 22 to 6 runs past midnight, so 23:30 and
        /// 01:00 the next date are inside it and 12:00 is not, and a 10-minute stay stays within
        /// the 15 free minutes.
        /// </summary>
        [Theory]
        [InlineData(8, 18, "2024-03-05 09:00", 120, 5)]
        [InlineData(8, 18, "2024-03-05 19:00", 120, 10)]
        [InlineData(8, 18, "2024-03-05 09:00", 10, 0)]
        [InlineData(22, 6, "2024-03-05 23:30", 120, 5)]
        [InlineData(22, 6, "2024-03-06 01:00", 120, 5)]
        [InlineData(22, 6, "2024-03-06 12:00", 120, 10)]
        public void NumTimeChargesByTheWindowOnTheEntryDate(int firstStart, int firstEnd, string entry, int minutes, int expected)
        {
            var rule = Rule<FeeByNumTime>($$"""{"freeMinute":15,"FirstStartHour":{{firstStart}},"FirstStartMinute":0,"FirstEndHour":{{firstEnd}},"FirstEndMinute":0,"FirstMoney":5,"SecondMoney":10}""");
            DateTime dtIn = At(entry);
            Assert.Equal(expected, rule.GetMoney(dtIn, dtIn.AddMinutes(minutes), 0));
        }

        /// <summary>
        /// Worked with startHour 2 at 5 and each further hour at 2: 60 minutes cost 5 and 180 cost
        /// 5 + 2 = 7; 275 minutes less the discount hour, with or without the 15 used free minutes,
        /// leave two started hours past the first two, 9; noneFirstHour prices all 3 hours at 2, 6;
        /// with dayMoney 20, 10 hours (21 uncapped) cost 20 and 27 hours cost 20 + 7.
        /// </summary>
        [Theory]
        [InlineData(0, 60, 0, 0, false, 5)]
        [InlineData(0, 180, 0, 0, false, 7)]
        [InlineData(0, 275, 1, 15, false, 9)]
        [InlineData(0, 180, 0, 0, true, 6)]
        [InlineData(20, 600, 0, 0, false, 20)]
        [InlineData(20, 1620, 0, 0, false, 27)]
        public void HourPricesStartAndStepsWithOrWithoutADayCap(int dayMoney, int minutes, double discountHour, double freeMinutes, bool noneFirstHour, int expected)
        {
            var rule = Rule<FeeByHour>($$"""{"freeMinute":15,"startHour":2,"startMoney":5,"overHour":1,"overMoney":2,"dayMoney":{{dayMoney}},"mostMoney":0}""");
            Assert.Equal(expected, rule.getMoney(Day, Day.AddMinutes(minutes), false, discountHour, freeMinutes, noneFirstHour));
        }

        /// <summary>
        /// Here startHour 1 costs 4 and each half hour after it 1: 100 minutes are 4 + 2 = 6, or,
        /// with noneFirstHour, 4 started half hours at 1 = 4; with dayMoney 15, 20 hours (42
        /// uncapped) cost 15 and 25 hours cost 15 + 4 = 19.
        /// </summary>
        [Theory]
        [InlineData(0, 100, false, 6)]
        [InlineData(0, 100, true, 4)]
        [InlineData(15, 1200, false, 15)]
        [InlineData(15, 1500, false, 19)]
        public void Hour24NotIncludedFreePricesStartAndStepsWithOrWithoutADayCap(int dayMoney, int minutes, bool noneFirstHour, int expected)
        {
            var rule = Rule<FeeByHour24NotIncludedFree>($$"""{"freeMinute":0,"startHour":1,"startMoney":4,"overHour":0.5,"overMoney":1,"dayMoney":{{dayMoney}},"mostMoney":0}""");
            Assert.Equal(expected, rule.getMoney(Day, Day.AddMinutes(minutes), false, 0, 0, noneFirstHour));
        }

        /// <summary>
        /// With freeMinute 10, 8 minutes are free; 55 minutes give 5, the start 3 plus one step of
        /// 2; with a 1-hour block at 10, 95 minutes give 10 + 4, two more steps; with hour 24 no
        /// block ends within the 60-minute stay, which costs 3 + two steps = 7.
        /// </summary>
        [Theory]
        [InlineData(1, 10, 95, 14)]
        [InlineData(1, 10, 55, 5)]
        [InlineData(1, 10, 8, 0)]
        [InlineData(24, 0, 60, 7)]
        public void MinutePricesHourBlocksAndTheRestWithOrWithoutAnHourCap(int hour, int hourMoney, int minutes, int expected)
        {
            var rule = Rule<FeeByMinute>($$"""{"freeMinute":10,"startMinute":30,"startMoney":3,"overMinute":15,"overMoney":2,"hour":{{hour}},"hourMoney":{{hourMoney}},"mostMoney":0}""");
            Assert.Equal(expected, rule.GetMoney(Day, Day.AddMinutes(minutes), false, 0));
        }

        /// <summary>
        /// fee0 to fee3 price up to 1, 2 and 3 hours and beyond: 60 min 5, 61 min 8, 135 min 10;
        /// 200 min would be 40 but stops at dayMoney 30; 15 free minutes take 75 down to 60, 5;
        /// whole days cost 30 each, so 25 h is 30 + 5 and 49 h (65) stops at mostMoney 50.
        /// </summary>
        [Theory]
        [InlineData(60, 0, 5)]
        [InlineData(61, 0, 8)]
        [InlineData(135, 0, 10)]
        [InlineData(200, 0, 30)]
        [InlineData(75, 15, 5)]
        [InlineData(1440, 0, 30)]
        [InlineData(1500, 0, 35)]
        [InlineData(2940, 0, 50)]
        public void DefinedChargesTheHourBracketAndWholeDays(int minutes, double freeMinutes, int expected)
        {
            var rule = Rule<FeeByDefined>("""{"fee0":5,"fee1":8,"fee2":10,"fee3":40,"freeMinute":15,"dayMoney":30,"mostMoney":50}""");
            Assert.Equal(expected, rule.getMoney(Day, Day.AddMinutes(minutes), false, 0, freeMinutes));
        }

        /// <summary>
        /// Whole units are counted down: 150 minutes less half an hour are 2 units, 6; 100 minutes
        /// are 1 unit, 3; 30 minutes make no unit.
        /// </summary>
        [Theory]
        [InlineData(150, 0.5, 6)]
        [InlineData(100, 0, 3)]
        [InlineData(30, 0, 0)]
        public void DayChargesWholeUnitsAfterTheDiscount(int minutes, double discountHour, int expected)
        {
            var rule = Rule<FeeByDay>("""{"UnitHours":1,"UnitMoney":3,"IsMultiple":false}""");
            Assert.Equal(expected, rule.GetMoney(Day, Day.AddMinutes(minutes), discountHour));
        }

        /// <summary>
        /// dayPaid 10 is charged for each calendar date the stay touches after the discount: an
        /// exit at midnight adds no date, 22:00 to 01:00 two days later touches 3 dates for 30, and
        /// 2 discount hours move a 23:00 entry to 01:00 the next day, leaving one date.
        /// </summary>
        [Theory]
        [InlineData("2024-03-05 10:00", "2024-03-05 10:20", 0, 0)]
        [InlineData("2024-03-05 10:00", "2024-03-06 00:00", 0, 10)]
        [InlineData("2024-03-04 22:00", "2024-03-06 01:00", 0, 30)]
        [InlineData("2024-03-04 23:00", "2024-03-05 02:00", 2, 10)]
        public void DayPaidChargesEachDateAfterTheDiscountHours(string entry, string exit, double discountHour, int expected)
        {
            var rule = Rule<FeeByDayPaid>("""{"freeMinute":30,"dayPaid":10}""");
            Assert.Equal(expected, rule.GetMoney(At(entry), At(exit), false, discountHour));
        }

        /// <summary>
        /// The amounts fit 20 for a rest under 24 hours that stays on its date and 25 for each 24
        /// hours, or rest, that passes a midnight: 22:00 to 08:00 is 25, 50 hours from 08:00 are 25
        /// + 25 + 20 = 70, 46 hours from 10:00 are 25 + 25 = 50, and 31 days 2 hours are 31 × 25 +
        /// 20 = 795; with isTodayPaid only the 5 for a midnight is left.
        /// </summary>
        [Theory]
        [InlineData("2024-03-05 08:00", "2024-03-05 18:00", false, 0, null, 20)]
        [InlineData("2024-03-04 22:00", "2024-03-05 08:00", false, 0, null, 25)]
        [InlineData("2024-03-04 08:00", "2024-03-06 10:00", false, 0, null, 70)]
        [InlineData("2024-03-04 10:00", "2024-03-06 08:00", false, 0, null, 50)]
        [InlineData("2024-01-05 10:00", "2024-02-05 12:00", false, 0, null, 795)]
        [InlineData("2024-03-05 10:00", "2024-03-05 11:00", false, 1, null, 0)]
        [InlineData("2024-03-05 08:00", "2024-03-05 18:00", true, 0, null, 0)]
        [InlineData("2024-03-04 22:00", "2024-03-05 08:00", true, 0, null, 5)]
        [InlineData("2024-01-04 09:00", "2024-02-05 10:00", false, 0, "2024-01-05 09:00", 800)]
        public void DayAdditionChargesTheFirstDayAndEachLaterDay(string entry, string exit, bool isTodayPaid, double discountHour, string windowEnd, int expected)
        {
            var rule = Rule<FeeByDayAddition>("""{"freeMinute":30,"dayMoney":20,"additionMoney":5,"IsMultiple":false}""");
            // time24Hour stays DefaultDate except in the last case, which passes an end 24 hours
            // after a month-old entry; that stay of 32 days and an hour is expected at 800.
            DateTime time24Hour = windowEnd == null ? DateExtensions.DefaultDate : At(windowEnd);
            Assert.Equal(expected, rule.GetMoney(At(entry), At(exit), isTodayPaid, discountHour, time24Hour));
        }

        /// <summary>
        /// The same pattern at 30 a day plus 10 per midnight: 20:00 to 07:00 is 40, 73 hours are 3
        /// × 40 + 30 = 150, 71 hours from 10:00 are 40 + 40 + 40 = 120, and 31 days 2 hours are 31
        /// × 40 + 30 = 1270.
        /// </summary>
        [Theory]
        [InlineData("2024-03-05 09:00", "2024-03-05 18:00", 0, null, 30)]
        [InlineData("2024-03-04 20:00", "2024-03-05 07:00", 0, null, 40)]
        [InlineData("2024-03-05 09:00", "2024-03-08 10:00", 0, null, 150)]
        [InlineData("2024-03-05 10:00", "2024-03-08 09:00", 0, null, 120)]
        [InlineData("2024-01-05 10:00", "2024-02-05 12:00", 0, null, 1270)]
        [InlineData("2024-03-05 10:00", "2024-03-05 11:00", 1, null, 0)]
        [InlineData("2024-01-04 09:00", "2024-02-05 10:00", 0, "2024-01-05 09:00", 1280)]
        public void DaysAdditionChargesTheFirstDayAndEachLaterDay(string entry, string exit, double discountHour, string windowEnd, int expected)
        {
            var rule = Rule<FeeByDaysAddition>("""{"freeMinute":30,"dayMoney":30,"additionMoney":10,"IsMultiple":false}""");
            DateTime time24Hour = windowEnd == null ? DateExtensions.DefaultDate : At(windowEnd);
            Assert.Equal(expected, rule.GetMoney(At(entry), At(exit), false, discountHour, time24Hour));
        }

        // Two bands with a lunch gap; the first band's share is payable by card.
        private const string TimeBands = """
            [{"starHour":8,"starMinute":0,"endHour":12,"endMinute":0,"fristMinute":60,"fristMoney":5,"overMinute":30,"overMoney":2,"timeLimit":20,"paytype":true},
             {"starHour":14,"starMinute":0,"endHour":18,"endMinute":0,"fristMinute":60,"fristMoney":4,"overMinute":60,"overMoney":3,"timeLimit":10,"paytype":false}]
            """;

        [Fact]
        public void TimePricesEachBandAndTheSameObjectTwice()
        {
            // Builds a new rule from the same bands on each call, so the later cases start from
            // unused objects; band 1 prices 60 minutes at 5 then 30-minute steps at 2, band 2 60
            // minutes at 4 then hours at 3.
            FeeByTime Fresh(int dayMoney) => Rule<FeeByTime>($$"""{"freeMinute":0,"dayMoney":{{dayMoney}},"mostMoney":0,"IsHaveFirstTime":true,"IsCompleteTime":false,"arr":{{TimeBands}}}""");

            // Split at a window end of 10:00 as CalculateFee does: both parts on one object.
            var rule = Fresh(0);
            Assert.Equal(5, rule.getMoney(Day, Day.AddHours(1), out decimal card1, false, 0, 0, false));
            Assert.Equal(5, card1);
            // 10:00 to 15:00 on the object just used starts band 1 afresh: 10:00 to 12:00 is 5 + 2
            // × 2 = 9, all card, and 14:00 to 15:00 adds 4; the joined stay below prices 09:00 to
            // 12:00 as 5 + 4 × 2 = 13, so the two parts cost one more than the whole.
            Assert.Equal(13, rule.getMoney(Day.AddHours(1), Day.AddHours(6), out decimal card3, false, 0, 0, false));
            Assert.Equal(9, card3);
            Assert.Equal(17, rule.getMoney(Day, Day.AddHours(6), out decimal card, false, 0, 0, false));
            Assert.Equal(13, card);

            // One hour of discount covers the first period, so the caller asks for it to be priced.
            Assert.Equal(17, Fresh(0).getMoney(Day.AddHours(-1), Day.AddHours(6), out card, false, 1, 0, true));

            // Two whole days cost the band limits (30, card 20), or the day cap when it is set.
            Assert.Equal(77, Fresh(0).getMoney(Day.AddDays(-2), Day.AddHours(6), out card, false, 0, 0, false));
            // Card share: 2 × 20 from the days plus 13 from band 1 on the last day.
            Assert.Equal(53, card);
            // With dayMoney 15 the 45 is 3 × 15, the last day's 17 held to the cap as well, while
            // the card share 43 is 2 × 15 + 13.
            Assert.Equal(45, Fresh(15).getMoney(Day.AddDays(-2), Day.AddHours(6), out card, false, 0, 0, false));
            Assert.Equal(43, card);

            // A third band leaves a gap on each side; every band is still priced once, so 09:00 to
            // 21:00 costs 13 + 10 + 6.
            string threeBands = TimeBands.Replace("}]", """},{"starHour":20,"starMinute":0,"endHour":22,"endMinute":0,"fristMinute":60,"fristMoney":6,"overMinute":60,"overMoney":1,"timeLimit":10,"paytype":false}]""");
            var three = Rule<FeeByTime>($$"""{"freeMinute":0,"dayMoney":0,"mostMoney":0,"IsHaveFirstTime":true,"IsCompleteTime":false,"arr":{{threeBands}}}""");
            // Band 2's four hours would cost 4 + 3 × 3 = 13 and are held to its timeLimit 10.
            Assert.Equal(29, three.getMoney(Day, Day.AddHours(12), out card, false, 0, 0, false));
        }

        [Fact]
        public void TimeTransPricesEachBandAndTheSameObjectTwice()
        {
            const string json = """
                {"freeMinute":0,"dayMoney":0,"mostMoney":0,"arrPeriod":[
                 {"starHour":8,"starMinute":0,"endHour":12,"endMinute":0,"fristMinute":60,"fristMoney":5,"overMinute":30,"overMoney":2,"timeLimit":20,"IsMultiple":false},
                 {"starHour":14,"starMinute":0,"endHour":18,"endMinute":0,"fristMinute":60,"fristMoney":4,"overMinute":60,"overMoney":3,"timeLimit":10,"IsMultiple":false}]}
                """;
            DateTime noExit = DateExtensions.DefaultDate;

            var rule = Rule<FeeByTimeTrans>(json);
            // The amounts match FeeByTime's, 5 and then 13 on the same object and 17 for the stay
            // as one, so the first call leaves nothing behind that changes the second.
            Assert.Equal(5, rule.getMoney(Day, Day.AddHours(1), false, noExit, 0, 0, false));
            Assert.Equal(13, rule.getMoney(Day.AddHours(1), Day.AddHours(6), false, noExit, 0, 0, false));
            Assert.Equal(17, rule.getMoney(Day, Day.AddHours(6), false, noExit, 0, 0, false));

            // No dayMoney cap and no card share here: 2 × 30 from the band limits plus 17.
            Assert.Equal(77, Rule<FeeByTimeTrans>(json).getMoney(Day.AddDays(-2), Day.AddHours(6), false, noExit, 0, 0, false));

            // Only Mondays are charged: 2024-03-05 is a Tuesday, 2024-03-04 a Monday.
            string mondays = json.Replace("{\"freeMinute\"", "{\"IsMonday\":true,\"freeMinute\"");
            Assert.Equal(0, Rule<FeeByTimeTrans>(mondays).getMoney(Day, Day.AddHours(6), false, noExit, 0, 0, false));
            Assert.Equal(17, Rule<FeeByTimeTrans>(mondays).getMoney(Day.AddDays(-1), Day.AddDays(-1).AddHours(6), false, noExit, 0, 0, false));

            // A third band leaves gaps whose filler bands overlap; 09:00 to 21:00 costs 13 + 10 + 6.
            string threeBands = json.Replace("}]}", """},{"starHour":20,"starMinute":0,"endHour":22,"endMinute":0,"fristMinute":60,"fristMoney":6,"overMinute":60,"overMoney":1,"timeLimit":10,"IsMultiple":false}]}""");
            Assert.Equal(29, Rule<FeeByTimeTrans>(threeBands).getMoney(Day, Day.AddHours(12), false, noExit, 0, 0, false));
        }

        [Fact]
        public void TimeAdvancePricesEachBandAndTheSameObjectTwice()
        {
            const string json = """
                {"freeMinute":0,"moneyDay":20,"moneyMost":25,"arrTime":[
                 {"starHour":8,"starMinute":0,"endHour":12,"endMinute":0,"stageHour":2,"preMinute":30,"firstPerMoney":2,"secondPerMoney":3,"timeLimit":30},
                 {"starHour":14,"starMinute":0,"endHour":18,"endMinute":0,"stageHour":1,"preMinute":30,"firstPerMoney":1,"secondPerMoney":1,"timeLimit":5}]}
                """;

            var rule = Rule<FeeByTimeAdvance>(json);
            // Band 1 charges 2 per 30 minutes for its first stageHour of 2 hours and 3 per 30
            // minutes after: 09:00 to 11:30 is 4 × 2 + 3 = 11.
            Assert.Equal(11, rule.getMoney(Day, Day.AddMinutes(150), false, 0, 0));
            // 14:30 to 16:00 lies in band 2: two half hours at 1 in its first hour and one more at
            // 1, 3.
            Assert.Equal(3, rule.getMoney(Day.AddMinutes(330), Day.AddMinutes(420), false, 0, 0));
            // Whether 30 free minutes or one discount hour is taken off, the start moves to 09:00
            // and the price stays 11.
            Assert.Equal(11, rule.getMoney(Day.AddMinutes(-30), Day.AddMinutes(150), false, 0, 30));
            Assert.Equal(11, rule.getMoney(Day.AddMinutes(-60), Day.AddMinutes(150), false, 1, 0));

            // One whole day at moneyDay 20 plus the 11, capped at moneyMost 25.
            Assert.Equal(25, Rule<FeeByTimeAdvance>(json).getMoney(Day.AddDays(-1), Day.AddMinutes(150), false, 0, 0));

            // An entry in the unpriced gap pays for the band after it: 14:00 to 15:00 is 2.
            Assert.Equal(2, Rule<FeeByTimeAdvance>(json).getMoney(Day.AddHours(4), Day.AddHours(6), false, 0, 0));
            // Hourly intervals: the first 2 hours are 2 intervals at 2, the third hour 1 at 3.
            string hourly = json.Replace("\"preMinute\":30,\"firstPerMoney\":2", "\"preMinute\":60,\"firstPerMoney\":2");
            Assert.Equal(7, Rule<FeeByTimeAdvance>(hourly).getMoney(Day.AddHours(-1), Day.AddHours(2), false, 0, 0));
        }

        [Fact]
        public void TimeActualPricesEachPeriodAndTheSameObjectTwice()
        {
            const string json = """
                {"freeMinute":0,"OneDayMoney":40,"IsHaveFirstTime":false,"IsCompleteTime":false,"arrPeriod":[
                 {"starHour":8,"starMinute":0,"endHour":20,"endMinute":0,"fristMinute":60,"fristMoney":5,"overMinute":30,"overMoney":2},
                 {"starHour":20,"starMinute":0,"endHour":8,"endMinute":0,"fristMinute":60,"fristMoney":3,"overMinute":60,"overMoney":1}]}
                """;
            // 18:00 to 22:30 runs from the day period, 08:00 to 20:00, into the night period,
            // 20:00 to 08:00 the next day.
            DateTime dtIn = new DateTime(2024, 3, 5, 18, 0, 0), dtOut = dtIn.AddMinutes(270);

            var rule = Rule<FeeByTimeActual>(json);
            Assert.Equal(12, rule.GetMoney(dtIn, dtOut, false, 0));
            // The same call again gives the same 12, so the first call leaves nothing that changes
            // the second.
            Assert.Equal(12, rule.GetMoney(dtIn, dtOut, false, 0));
            // An hour earlier with one discount hour is priced as the same 18:00 entry.
            Assert.Equal(11, rule.GetMoney(dtIn.AddHours(-1), dtOut, false, 1));
            // A day earlier adds one OneDayMoney of 40: 40 + 12.
            Assert.Equal(52, rule.GetMoney(dtIn.AddDays(-1), dtOut, false, 0));

            // isMulNoneFree denies the 30 free minutes to a stay flagged as entered today.
            var noFree = Rule<FeeByTimeActual>(json.Replace("\"freeMinute\":0", "\"freeMinute\":30,\"isMulNoneFree\":true"));
            Assert.Equal(5, noFree.GetMoney(dtIn, dtIn.AddMinutes(20), true, 0));
            Assert.Equal(0, noFree.GetMoney(dtIn, dtIn.AddMinutes(20), false, 0));

            // With a gap between periods the object gains filler periods; a used one prices as a
            // fresh one.
            string gapped = json.Replace("\"endHour\":20,", "\"endHour\":19,");
            var used = Rule<FeeByTimeActual>(gapped);
            // The result is discarded; this call only puts the object through one pricing before
            // the comparison.
            used.GetMoney(dtIn, dtOut, false, 0);
            // 16:30 to 22:30 on the used object has to equal the same stay priced on a new one.
            Assert.Equal(Rule<FeeByTimeActual>(gapped).GetMoney(dtIn.AddMinutes(-90), dtOut, false, 0), used.GetMoney(dtIn.AddMinutes(-90), dtOut, false, 0));
            // An entry in the gap pays for the period after it: 20:00 to 21:00 is 1.
            Assert.Equal(1, used.GetMoney(dtIn.AddMinutes(90), dtIn.AddHours(3), false, 0));
        }
    }
}
