/*
 * Holds one graph entry built from "name;value;status" text. An empty status becomes KO; otherwise
 * its number is cast to ReadingStatus.
 */
using System;

namespace RalsaLix.Core.Services
{
    public class MeterGraph
    {
        public MeterGraph(string item)
        {
            // Fewer than three ';' fields throws an IndexOutOfRangeException below.
            var itemData = item.Split(';');

            Name = itemData[0];
            Value = itemData[1];

            if (string.IsNullOrEmpty(itemData[2]))
            {
                ReadingStatus = ReadingStatus.KO;
            }
            else
            {
                ReadingStatus = (ReadingStatus)Convert.ToInt32(itemData[2]);
            }
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public ReadingStatus ReadingStatus { get; set; }
    }
}
