/*
 * Converts between .NET DateTime values and slash-separated date text in the Persian, Hijri or
 * Gregorian calendar. One direction starts from the DateTime constructor and formats text through
 * ToFarsiDate, ToHijriDate or ToOtherDate. The other starts from the date-string constructors, and
 * ToDateTime parses the text back into a DateTime. ToCalendar fills Date, Hour, Minute and Second
 * from a DateTime. The rightToLeft flag chooses day/month/year order rather than year/month/day,
 * and it is applied the same way when writing and when parsing.
 */
using System;
using System.Globalization;

namespace CommonLibrary
{
    public class DateConvertor
    {
        public const char DateSpliter = '/';
        /// <summary>
        /// ToDateTime reads only the hour, minute, second and millisecond of time. The 1900-01-01
        /// date part exists only to hold the clock.
        /// </summary>
        private DateTime time;
        private DateType dateType;
        private bool rightToLeft;
        #region Constructor
        public DateConvertor(DateType dateType, bool rightToLeft)
        {
            this.dateType = dateType;
            this.rightToLeft = rightToLeft;
        }

        /// <summary>
        /// With no clock given, the result of ToDateTime falls at midnight.
        /// </summary>
        public DateConvertor(string date, DateType dateType, bool rightToLeft)
            : this(date, dateType, rightToLeft, new DateTime(1900, 1, 1, 0, 0, 0))
        {

        }
        public DateConvertor(string date, DateType dateType, bool rightToLeft, DateTime time)
            : this(dateType, rightToLeft)
        {
            this.date = date;
            this.time = time;
        }
        /// <summary>
        /// Out-of-range hour, minute or second values make the DateTime constructor throw before
        /// the object exists.
        /// </summary>
        public DateConvertor(string date, DateType dateType, bool rightToLeft, int hour, int minute, int second)
            : this(date, dateType, rightToLeft, new DateTime(1900, 1, 1, hour, minute, second))
        {

        }
        /// <summary>
        /// Sets up the formatting direction. The To...Date methods read dateTime, while date and
        /// dateType stay unset.
        /// </summary>
        public DateConvertor(DateTime dt, bool rightToLeft)
        {
            this.dateTime = dt;
            this.rightToLeft = rightToLeft;
        }
        #endregion
        private DateTime dateTime;
        private int hour;
        private int minute;
        private int second;
        private string date;
        /// <summary>
        /// The calendar comes from the argument, not from the field. میلادي, or any other value,
        /// leaves c null, so the result is an empty string.
        /// </summary>
        public string ToOtherDate(DateType dateType, bool withTime)
        {
            Calendar c = null;
            switch (dateType)
            {
                case DateType.خورشيدي:
                    c = new PersianCalendar();
                    break;
                    
                case DateType.قمري:
                    c = new HijriCalendar();
                    break;
                    
            }
            if (c != null)
            {
               return GetDateWithFormat(rightToLeft, withTime, c.GetYear(dateTime), c.GetMonth(dateTime)
                , c.GetDayOfMonth(dateTime), c.GetHour(dateTime), c.GetMinute(dateTime), c.GetSecond(dateTime));
            }
            return "";           
        }

        public string ToHijriDate(bool withTime)
        {
            HijriCalendar c = new HijriCalendar();
            return GetDateWithFormat(rightToLeft, withTime, c.GetYear(dateTime), c.GetMonth(dateTime)
                , c.GetDayOfMonth(dateTime), c.GetHour(dateTime), c.GetMinute(dateTime), c.GetSecond(dateTime));
        }

        public string ToFarsiDate(bool withTime)
        {
            PersianCalendar c = new PersianCalendar();
            return GetDateWithFormat(rightToLeft, withTime, c.GetYear(dateTime), c.GetMonth(dateTime)
                , c.GetDayOfMonth(dateTime), c.GetHour(dateTime), c.GetMinute(dateTime), c.GetSecond(dateTime));
        }

        /// <summary>
        /// Day and month are zero-padded to two digits, but year and hour are not, and the second
        /// argument is never written. For example, day 5, month 3, year y, hour 9 and minute 7 give
        /// 05/03/y 9:07 when rightToLeft, and y/03/05 9:07 otherwise.
        /// </summary>
        private string GetDateWithFormat(bool rightToLeft, bool withTime, int year, int month, int day, int hour, int minute, int second)
        {
            string date = "";
            string rDay, rMonth;
            if (day >= 10)
                rDay = day.ToString();
            else
                rDay = "0" + day.ToString();
            if (month >= 10)
                rMonth = month.ToString();
            else
                rMonth = "0" + month.ToString();
            if (rightToLeft)
            {
                date += rDay + DateSpliter;
                date += rMonth + DateSpliter;
                date += year.ToString();
                if (withTime)
                {
                    date += " ";
                    date += hour.ToString();
                    date += ":" + minute.ToString("00");
                }
            }
            else
            {
                date += year.ToString() + DateSpliter;
                date += rMonth + DateSpliter;
                date += rDay;
                if (withTime)
                {
                    date += " ";
                    date += hour.ToString();
                    date += ":" + minute.ToString("00");
                }
            }
            return date;
        }

        /// <summary>
        /// Always returns year, month and day in slots 0, 1 and 2, whatever the text order. With
        /// rightToLeft the text is read as day/month/year. Text with fewer than three parts throws
        /// on the index, and a non-numeric part throws in int.Parse.
        /// </summary>
        private int[] SplitDate()
        {
            string[] parts=date.Split(DateSpliter);
            int[] a=new int[parts.Length];
            if (rightToLeft)
            {
                a[2]=int.Parse(parts[0]);
                a[1]=int.Parse(parts[1]);
                a[0]=int.Parse(parts[2]);
            }
            else
            {
                a[0]=int.Parse(parts[0]);
                a[1]=int.Parse(parts[1]);
                a[2]=int.Parse(parts[2]);
            }
            return a;
        }

        /// <summary>
        /// Reads the split numbers as a date in the calendar named by dateType and returns the
        /// matching Gregorian DateTime, taking the clock from time. For example, with خورشيدي and
        /// rightToLeft, the text 1/1/y means day 1 of month 1 in Persian year y. The calendars
        /// throw on a day or month outside their range.
        /// </summary>
        public DateTime ToDateTime()
        {
            int[] a = SplitDate();
            switch (dateType)
            {
                case DateType.خورشيدي:
                    PersianCalendar c = new PersianCalendar();
                    return c.ToDateTime(a[0], a[1], a[2], time.Hour, time.Minute, time.Second, time.Millisecond);                    
                case DateType.میلادي:
                    return new DateTime(a[0], a[1], a[2], time.Hour, time.Minute, time.Second, time.Millisecond);
                case DateType.قمري:
                    HijriCalendar hc = new HijriCalendar();
                    return hc.ToDateTime(a[0], a[1], a[2], time.Hour, time.Minute, time.Second, time.Millisecond);                    
            }
            // Reached only for a value outside the three enum members. new DateTime() is
            // DateTime.MinValue.
            return new DateTime();
        }
        public int Hour
        {
            get { return hour; }
            set { hour = value; }
        }
        public int Minute
        {
            get { return minute; }
            set { minute = value; }
        }

        public int Second
        {
            get { return second; }
            set { second = value; }
        }

        public string Date
        {
            get { return date; }
            set { date = value;}
        }
        /// <summary>
        /// Works in reverse of ToDateTime. It writes dt into Date, Hour, Minute and Second,
        /// expressed in the calendar named by dateType, using the same order convention that
        /// SplitDate reads back.
        /// </summary>
        public void ToCalendar(DateTime dt)
        {
            Calendar c=null ;
            switch (dateType)
            {
                case DateType.خورشيدي:
                    c = new PersianCalendar();
                    break;                    
                // Gregorian needs no Calendar object, so the DateTime's own fields are used
                // directly.
                case DateType.میلادي:
                    SetDateTime(dt);
                    return ;                    
                case DateType.قمري:
                    c = new HijriCalendar();
                    break;                    
            }
            SetDateTime(c,dt); 
        }

        private void SetDateTime(Calendar c, DateTime dt)
        {          
            // Unlike GetDateWithFormat, day and month are not zero-padded here, for example 5/3/y.
            // SplitDate parses either form, because int.Parse ignores leading zeros.
            date = "";
            if (rightToLeft)
            {
                date += c.GetDayOfMonth(dt).ToString() + DateSpliter;
                date += c.GetMonth(dt).ToString() + DateSpliter;
                date += c.GetYear(dt).ToString();
            }
            else
            {
                date += c.GetYear(dt).ToString() + DateSpliter;
                date += c.GetMonth(dt).ToString() + DateSpliter;
                date += c.GetDayOfMonth(dt).ToString();

            }
            hour = c.GetHour(dt);
            minute = c.GetMinute(dt);
            second = c.GetSecond(dt);
        }

        private void SetDateTime( DateTime dt)
        {
            date = "";
            if (rightToLeft)
            {
                date += dt.Day.ToString() + DateSpliter;
                date += dt.Month.ToString() + DateSpliter;
                date += dt.Year.ToString();
            }
            else
            {
                date += dt.Year.ToString() + DateSpliter;
                date += dt.Month.ToString() + DateSpliter;
                date += dt.Day.ToString();

            }
            hour = dt.Hour;
            minute = dt.Minute;
            second = dt.Second;
        }
                    
    }
}
