/*
 * Extension methods on DateTime that find week, month and year boundaries and turn dates into
 * display or SQL strings. Most boundary methods rebuild the value by formatting it with a pattern
 * that pins the day or the time, then parsing it back with Convert.ToDateTime, which also drops
 * fractions of a second. The keeyTime flag chooses between keeping the clock time and forcing
 * 00:00:00 at a start or 23:59:59 at an end. The string methods map particular values (year 1900
 * or 9999, a 1900-01-01 base date, MinValue, MaxValue) to an empty string.
 */
using System;

namespace BelleRia.Base
{
public static class DateTimeExtend
    {
        #region 周,月,年
        /// <summary>
        /// Weeks run Monday to Sunday, so the offset is the number of days since Monday, with
        /// Sunday (DayOfWeek 0) mapped to 6. For example, a Wednesday (3) gives i = 2, so two days
        /// are subtracted, and a Sunday steps back six days.
        /// </summary>
        public static DateTime FirstDateOfWeek(this DateTime someDate, bool keeyTime)
        {
            if (!keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-dd 00:00:00"));
            }

            int i = (int)someDate.DayOfWeek - 1;
            if (i == -1)
                i = 6;
            TimeSpan ts = new TimeSpan(i, 0, 0, 0);
            return someDate.Subtract(ts);
        }
        /// <summary>
        /// Adds the days left until Sunday: a Wednesday (3) adds 4, and a Sunday (0) adds none. The
        /// result is always the Sunday that closes the Monday-based week.
        /// </summary>
        public static DateTime LastDateOfWeek(this DateTime someDate, bool keeyTime)
        {
            if (!keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-dd 23:59:59"));
            }
            
            int i = (int)someDate.DayOfWeek;
            if (i != 0)
                i = 7 - i;
            TimeSpan ts = new TimeSpan(i, 0, 0, 0);
            return someDate.Add(ts);
        }
        public static DateTime FirstDateOfMonth(this DateTime someDate, bool keeyTime)
        {            
            if (keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-01 HH:mm:ss"));
            }
            else
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-01 00:00:00"));
            }
            return someDate;
        }
        /// <summary>
        /// The day is already 1 before AddMonths runs, so no month-end clamping can occur. For
        /// example, 2024-02-15 becomes 02-01, then 03-01, then steps back one day to 02-29.
        /// </summary>
        public static DateTime LastDateOfMonth(this DateTime someDate, bool keeyTime)
        {
            someDate = someDate.FirstDateOfMonth(keeyTime);

            someDate = someDate.AddMonths(1);

            someDate = someDate.AddDays(-1);
            // With the time kept, reformatting only drops fractions of a second; the other branch
            // forces 23:59:59.
            if (keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-dd 23:59:59"));
            }
            return someDate;
        }
        public static DateTime FirstDateOfPrevMonth(this DateTime someDate, bool keeyTime)
        {
            // The month is shifted before the day is pinned, so AddMonths can clamp freely: 31
            // March becomes 28 or 29 February, then the 1st of that month.
            someDate = someDate.AddMonths(-1);
            if (keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-01 HH:mm:ss"));
            }
            else
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-01 00:00:00"));
            }
            return someDate;
        }
        public static DateTime LastDateOfPrevMonth(this DateTime someDate, bool keeyTime)
        {
            // The day before the first of the current month is the last day of the previous one,
            // so 2024-03-10 gives 2024-02-29.
            someDate = someDate.FirstDateOfMonth(keeyTime);

            someDate = someDate.AddDays(-1);
            if (keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-MM-dd 23:59:59"));
            }
            return someDate;
        }
        public static DateTime FirstDateOfYear(this DateTime someDate, bool keeyTime)
        {
            if (keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-01-01 HH:mm:ss"));
            }
            else
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-01-01 00:00:00"));
            }
            return someDate;
        }
        public static DateTime LastDateOfYear(this DateTime someDate, bool keeyTime)
        {
            if (keeyTime)
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-12-31 HH:mm:ss"));
            }
            else
            {
                someDate = Convert.ToDateTime(someDate.ToString("yyyy-12-31 23:59:59"));
            }
            return someDate;
        }
        #endregion

        #region
        public static string ToDateString(this DateTime someDate)
        {
            // Any date in year 1900 or 9999 renders as an empty string, whatever its month, day or
            // time.
            if (someDate.Year == 1900 || someDate.Year == 9999)
            {
                return "";
            }
            else
                return someDate.ToString("yyyy-MM-dd");
        }
        public static string ToDateTimeString(this DateTime someDate)
        {
            if (someDate.Year == 1900 || someDate.Year == 9999)
            {
                return "";
            }
            else
                return someDate.ToString("yyyy-MM-dd HH:mm:ss");
        }
        public static string ToSqlDateString(this DateTime someDate)
        {
             // Only a value equal to this base date is blank, whereas ToDateString blanks every
             // date in 1900 or 9999.
             DateTime baseDate = PublicFuction.CNullToDate("1900-01-01");
             if (someDate == baseDate)
            {
                return "";
            }
            else
            {
                return someDate.ToString("yyyy-MM-dd");
            }
        }
        public static string ToSqlDateTimeString(this DateTime someDate)
        {
            DateTime baseDate = PublicFuction.CNullToDate("1900-01-01");
            if (someDate == baseDate)
            {
                return "";
            }
            else
            {
                return someDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        public static DateTime ToSqlDateTime(this DateTime someDate)
        {
            DateTime baseDate = PublicFuction.CNullToDate("1900-01-01");
            // Anything earlier than the base date is clamped up to it; equal or later dates pass
            // unchanged.
            if (someDate < baseDate)
            {
                someDate = baseDate;
            }
            return someDate;
        }

        public static string ToFriendlyString(this DateTime someDate)
        {
            // These extremes are excluded first. Besides blanking them, this keeps the AddDays(1)
            // below from being reached with DateTime.MaxValue, which would throw.
            if((someDate==DateTime.MaxValue)||(someDate==DateTime.MinValue))
            {
                return "";
            }
            else
            { 
            DateTime baseDate = PublicFuction.CNullToDate("1900-01-01");
            if(someDate==baseDate)
            {
                return "";
            }
            else
            {
                // The comparison uses the local clock on every call. A date from today gets a
                // label chosen by hour band (0 to 11, 12 to 17, 18 to 23), followed by HH:mm.
                if (someDate.Date == DateTime.Now.Date)
                {
                    int hour = someDate.Hour;
                    string pre = "早上";
                    if (hour >= 12 && hour < 18)
                    {
                        pre = "下午 ";
                    }
                    else if (hour >= 18 && hour < 24)
                    {
                        pre = "晚上";
                    }
                    return pre + someDate.ToString("HH:mm");
                }
                else if (someDate.AddDays(1).Date == DateTime.Now.Date)
                {
                    return "昨天 " + someDate.ToString("HH:mm");
                }
                else if (someDate.AddDays(2).Date == DateTime.Now.Date)
                {
                    return "前天 " + someDate.ToString("HH:mm");
                }
                else  
                {
                    return someDate.ToString("MM月dd日");
                }
            }
        }
        }
        /// <summary>
        /// Uses the same checks in the same order as ToFriendlyString, but returns only the label
        /// or the month and day, never a clock time.
        /// </summary>
        public static string ToFriendlyDateString(this DateTime someDate)
        {
            if ((someDate == DateTime.MaxValue) || (someDate == DateTime.MinValue))
            {
                return "";
            }
            else
            {
                DateTime baseDate = PublicFuction.CNullToDate("1900-01-01");
                if (someDate == baseDate)
                {
                    return "";
                }
                else
                {
                    if (someDate.Date == DateTime.Now.Date)
                    {
                        int hour = someDate.Hour;
                        string pre = "早上";
                        if (hour >= 12 && hour < 18)
                        {
                            pre = "下午";
                        }
                        else if (hour >= 18 && hour < 24)
                        {
                            pre = "晚上";
                        }
                        return pre;
                    }
                    else if (someDate.AddDays(1).Date == DateTime.Now.Date)
                    {
                        return "昨天";
                    }
                    else if (someDate.AddDays(2).Date == DateTime.Now.Date)
                    {
                        return "前天";
                    }
                    else
                    {
                        return someDate.ToString("MM月dd日");
                    }
                }
            }
        }
        #endregion
    }
}
