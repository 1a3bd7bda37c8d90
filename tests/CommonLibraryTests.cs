/*
 * Checks the date, money, unit, list and control helpers of CommonLibrary against fixed expected
 * values, most date cases turning the one instant Nowruz into text in three calendars or reading
 * it back.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using CommonLibrary;
using Xunit;

namespace Tests
{
    public class DateConvertorTests
    {
        // Nowruz 1399 in the Persian calendar, 26 Rajab 1441 in the (tabular) Hijri calendar.
        static readonly DateTime Nowruz = new DateTime(2020, 3, 20, 8, 5, 9);

        [Fact]
        public void ShowsADateInThePersianAndHijriCalendars()
        {
            // Cases with both flags true expect the day first and the time as hour:minutes; cases
            // with both false expect the year first and no time.
            Assert.Equal("1399/01/01", new DateConvertor(Nowruz, false).ToFarsiDate(false));
            Assert.Equal("26/07/1441 8:05", new DateConvertor(Nowruz, true).ToHijriDate(true));
            Assert.Equal("01/01/1399 8:05", new DateConvertor(Nowruz, true).ToOtherDate(DateType.خورشيدي, true));
            Assert.Equal("1441/07/26", new DateConvertor(Nowruz, false).ToOtherDate(DateType.قمري, false));
            // The test expects no text at all from ToOtherDate for DateType.میلادي.
            Assert.Equal("", new DateConvertor(Nowruz, false).ToOtherDate(DateType.میلادي, true));
        }

        [Theory]
        [InlineData(DateType.خورشيدي, true, "1/1/1399")]
        [InlineData(DateType.میلادي, false, "2020/3/20")]
        [InlineData(DateType.قمري, false, "1441/7/26")]
        public void ToCalendarFillsDateAndTime(DateType type, bool rightToLeft, string date)
        {
            // Unlike the padded strings above, Date carries no leading zeros, and the
            // constructor's flag alone sets the order: true gives 1/1/1399, false gives 2020/3/20.
            var convertor = new DateConvertor(type, rightToLeft);
            convertor.ToCalendar(Nowruz);
            Assert.Equal(date, convertor.Date);
            Assert.Equal(new[] { 8, 5, 9 }, new[] { convertor.Hour, convertor.Minute, convertor.Second });
        }

        [Fact]
        public void ReadsATypedDateInEachCalendar()
        {
            // A date with no time gives midnight, hence Nowruz.Date; the other two take the time
            // from separate hour, minute and second arguments or from a DateTime whose date part
            // the expected result shows is not used.
            Assert.Equal(Nowruz.Date, new DateConvertor("1399/01/01", DateType.خورشيدي, false).ToDateTime());
            Assert.Equal(Nowruz, new DateConvertor("20/03/2020", DateType.میلادي, true, 8, 5, 9).ToDateTime());
            Assert.Equal(Nowruz, new DateConvertor("26/7/1441", DateType.قمري, true, new DateTime(1900, 1, 1, 8, 5, 9)).ToDateTime());
        }
    }

    public class GlobalFuncTests
    {
        [Fact]
        public void WritesAndReadsMoneyText()
        {
            // Thousands are grouped with commas and a negative amount puts its minus sign after
            // the digits; GetPrice reads that form back, and a blank string reads as 0.
            Assert.Equal("1,005", GlobalFunc.GetCurrency(1005));
            Assert.Equal("1,000,000", GlobalFunc.GetCurrency(1000000));
            Assert.Equal("12,050-", GlobalFunc.GetCurrency(-12050));
            Assert.Equal(-12050, GlobalFunc.GetPrice("12,050-"));
            Assert.Equal(1000000, GlobalFunc.GetPrice("1,000,000"));
            Assert.Equal(0, GlobalFunc.GetPrice(" "));
        }

        [Fact]
        public void ConvertsMillimetresAndPixels()
        {
            // Pixels come back whole and millimetres to one decimal, and both asserts compare
            // exact values.
            Assert.Equal(28, GlobalFunc.MMToPixle(10));
            Assert.Equal(35.3, GlobalFunc.PixleToMM(100));
        }

        [Fact]
        public void MovesListItemsAndLeavesTheEnds()
        {
            // Traced: up at 1 gives b,a,c; down at 1 then moves a below c, giving b,c,a; up at 0
            // and down at 2 are at the ends and change nothing.
            var list = new ArrayList { "a", "b", "c" };
            GlobalFunc.ArrayListItemToUp(list, 1);
            Assert.Equal(new object[] { "b", "a", "c" }, list.ToArray());
            GlobalFunc.ArrayListItemToDown(list, 1);
            Assert.Equal(new object[] { "b", "c", "a" }, list.ToArray());
            GlobalFunc.ArrayListItemToUp(list, 0);
            GlobalFunc.ArrayListItemToDown(list, 2);
            Assert.Equal(new object[] { "b", "c", "a" }, list.ToArray());
        }

        [Fact]
        public void ClonesAControlWithItsChildren()
        {
            var panel = new Panel { Name = "panel", Width = 120 };
            panel.Controls.Add(new Button { Name = "ok", Text = "OK" });
            panel.Controls.Add(new TextBox { Name = "name", Text = "Ali" });

            // The clone must be a different Panel with the same width and two children of the same
            // types and texts, in order.
            var clone = (Panel)GlobalFunc.clone_control(panel);

            Assert.NotSame(panel, clone);
            Assert.Equal(120, clone.Width);
            Assert.Equal(2, clone.Controls.Count);
            Assert.IsType<Button>(clone.Controls[0]);
            Assert.Equal("OK", clone.Controls[0].Text);
            Assert.Equal("Ali", clone.Controls[1].Text);
        }
    }
}
