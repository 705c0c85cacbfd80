/*
 * Turns one text record from a meter into an object. Parse checks the record's prefix and strips
 * line breaks, then the private constructor splits the record on '|' and each section on ';'.
 * Sections 0 to 2 fill the channel fields and the timestamp, sections 3 to 8 become six
 * MeterReading items, and sections 9 and 10 become two MeterGraph items. An optional section 11
 * sets the channel ids. Any exception during parsing is logged and turns into a null result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cirrious.CrossCore;

namespace RalsaLix.Core.Services
{
    public class MeterData
    {
        /// <summary>
        /// Private, so instances come only through Parse, which catches whatever ParseInternal
        /// throws on a malformed record.
        /// </summary>
        private MeterData(string rawData)
        {
            RawData = rawData;
            Readings = new List<MeterReading>();
            Graphs = new List<MeterGraph>();
            ParseInternal(RawData);
        }

        public static MeterData Parse(string rawData)
        {
            try
            {
                // A null rawData makes StartsWith throw, so it also ends in the catch block and
                // returns null.
                if (!rawData.StartsWith("Frequency"))
                {
                    return null;
                }

                // Line breaks are dropped rather than used as separators, so a record split across
                // lines yields the same '|' sections.
                rawData = rawData.Replace("\r", string.Empty).Replace("\n", string.Empty);

                return new MeterData(rawData);
            }
            catch (Exception ex)
            {
                Mvx.Error("Error parsing meter data: {0}\r\n{1}", rawData, ex);

                return null;
            }
        }

        public int ChannelPlanId { get; private set; }

        public int ChannelIndex { get; private set; }

        public string ChannelPlan { get; private set; }

        public string ChannelNumber { get; private set; }

        public string Frequency { get; private set; }

        public string Profile { get; private set; }

        public string RawData { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public IList<MeterReading> Readings { get; private set; }

        public IList<MeterGraph> Graphs { get; private set; }

        private void ParseInternal(string rawData)
        {
            var sections = rawData.Split('|');

            // Channel Details
            var channelDetails = sections[0].Split(';');
            
            ChannelPlan = channelDetails[2];
            ChannelNumber = channelDetails[3];
            Frequency = channelDetails[1];
            Profile = channelDetails[4];
            
            // Date
            var dateSection = sections[1].Split(';');
            var mDate = dateSection[1];

            // Time
            var timeSection = sections[2].Split(';');
            var mTime = timeSection[1];

            // Date and time are parsed with the current culture as local time, then stored in UTC.
            TimeStamp = DateTime.Parse(mDate + " " + mTime).ToUniversalTime();

            // A record with fewer than eleven sections throws an IndexOutOfRangeException here or
            // below, which Parse turns into null.
            Readings.Add(new MeterReading(sections[3]));

            Readings.Add(new MeterReading(sections[4]));

            Readings.Add(new MeterReading(sections[5]));

            Readings.Add(new MeterReading(sections[6]));

            Readings.Add(new MeterReading(sections[7]));

            Readings.Add(new MeterReading(sections[8]));

            // Graph 1
            Graphs.Add(new MeterGraph(sections[9]));

            // Graph 2
            Graphs.Add(new MeterGraph(sections[10]));

            // Channel Index
            if (sections.Length > 11)
            {
                var channelIndexSection = sections[11].Split(';');

                ChannelPlanId = Convert.ToInt32(channelIndexSection[0]);
                ChannelIndex = Convert.ToInt32(channelIndexSection[1]);
            }
        }
    }
}
