using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Calendar reward

        private const string cCalendarMonthTable = "calendar_month_";

        /// <summary>
        /// The calendar's clock: Now moved on by the days the debug command added.
        /// </summary>
        private DateTime CalendarNow
        {
            get { return Now.AddDays(DebugCalendarDayOffset); }
        }

        /// <summary>
        /// The table of this calendar month (calendar_month_1, _2, ... one item per day), going
        /// round to the first when the data has no more.
        /// </summary>
        private ProtoRandomTable CalendarMonthTable
        {
            get { return GetCalendarMonthTable(CalendarRewardMonth); }
        }

        /// <summary>
        /// The table of the calendar month counted from 0, or the first one.
        /// </summary>
        private static ProtoRandomTable GetCalendarMonthTable(int month)
        {
            ProtoRandomTable table = RTSData.LoadedData.GetProtoObject<ProtoRandomTable>(cCalendarMonthTable + (month + 1), false);
            return table ?? RTSData.LoadedData.GetProtoObject<ProtoRandomTable>(cCalendarMonthTable + 1, false);
        }

        /// <summary>
        /// One day's reward can be taken once between two daily reset hours, while the month has
        /// days left; at a new month (which the command moves to first) from its first day.
        /// </summary>
        public bool IsCalendarRewardReady()
        {
            bool newMonth = IsCalendarReadyToAdvanceToNextMonth();
            int month = newMonth && CalendarRewardMonthStartTime != DateTime.MinValue ? CalendarRewardMonth + 1 : CalendarRewardMonth;
            ProtoRandomTable table = GetCalendarMonthTable(month);
            int consumed = newMonth ? 0 : CalendarRewardDaysConsumed;
            return table != null && CalendarNow >= CalendarRewardAvailableTime && consumed < table.Items.Count;
        }

        /// <summary>
        /// A new calendar month has begun since the current one started (or none has started).
        /// </summary>
        public bool IsCalendarReadyToAdvanceToNextMonth()
        {
            DateTime now = CalendarNow;
            return CalendarRewardMonthStartTime == DateTime.MinValue || now.Year != CalendarRewardMonthStartTime.Year || now.Month != CalendarRewardMonthStartTime.Month;
        }

        /// <summary>
        /// At a new month the next month's table starts from its first day.
        /// </summary>
        public void CalandarRewardMaybeAdvanceToNextMonth()
        {
            if (!IsCalendarReadyToAdvanceToNextMonth())
            {
                return;
            }

            bool first = CalendarRewardMonthStartTime == DateTime.MinValue;
            DateTime now = CalendarNow;
            CalendarRewardMonthStartTime = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            CalendarRewardDaysConsumed = 0;
            if (!first)
            {
                CalendarRewardMonth++;
            }
        }

        /// <summary>
        /// Grants today's item of the month's table and closes the calendar until the next reset
        /// hour.
        /// </summary>
        public void ConsumeCalendarReward()
        {
            ProtoRandomTable table = CalendarMonthTable;
            List<RandomItemResult> rolled = new List<RandomItemResult>();
            table.Items[CalendarRewardDaysConsumed].Roll(Rand, rolled);

            Dictionary<string, object> details = new Dictionary<string, object>();
            details.Add("category", transactionType.Other);
            List<RandomItemResult> granted = new List<RandomItemResult>();
            for (int i = 0; i < rolled.Count; i++)
            {
                GrantItem(rolled[i], ref granted, details);
            }

            CalendarRewardDaysConsumed++;
            DateTime now = CalendarNow;
            int resetHour = RTSData.ProtoGlobals.DailyRewardResetHour;
            DateTime next = new DateTime(now.Year, now.Month, now.Day, resetHour, 0, 0, DateTimeKind.Utc);
            if (now.Hour >= resetHour)
            {
                next += TimeSpan.FromDays(1);
            }

            CalendarRewardAvailableTime = next;
        }

        #endregion
    }
}
