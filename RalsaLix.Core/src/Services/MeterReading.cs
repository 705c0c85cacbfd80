/*
 * Holds one reading built from "name;value;units;status" text. An empty status becomes KO;
 * otherwise its number is cast to ReadingStatus.
 */
using System;
using System.Runtime.CompilerServices;

namespace RalsaLix.Core.Services
{
    public class MeterReading
    {
        public MeterReading(string item)
        {
            var itemData = item.Split(';');

            Name = itemData[0];
            Value = itemData[1];
            Units = itemData[2];

            if (string.IsNullOrEmpty(itemData[3]))
            {
                ReadingStatus = ReadingStatus.KO;
            }
            else
            {
                // A non-numeric status makes Convert.ToInt32 throw, and a number outside the enum
                // is kept unchanged by the cast.
                ReadingStatus = (ReadingStatus)Convert.ToInt32(itemData[3]);
            }
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Units { get; set; }

        public ReadingStatus ReadingStatus { get; set; }
    }
}
