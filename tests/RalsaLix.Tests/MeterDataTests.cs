/*
 * Checks MeterData.Parse on a reading record made of '|'-separated fields with ';'-separated
 * parts. A trailing "plan;index" field fills ChannelPlanId and ChannelIndex, as in "|3;7" giving 3
 * and 7. A record that is null, too short or holds a bad number comes back as null instead of
 * throwing.
 */
using RalsaLix.Core.Services;
using Xunit;

namespace RalsaLix.Tests
{
    public class MeterDataTests
    {
        private const string Record =
            "Frequency;55.25;STD;2;QAM64|Date;2026-12-14|Time;10:15:00|" +
            "Level;12.5;dBmV;1|MER;35.1;dB;1|BER;1E-9;;0|Noise;-45;dBmV;|Tilt;1.2;dB;1|Hum;0.5;%;1|" +
            "Constellation;ok;1|Spectrum;flat;";

        [Fact]
        public void ReadsTheOptionalPlanAndIndex()
        {
            var data = MeterData.Parse(Record + "|3;7");

            Assert.Equal(3, data.ChannelPlanId);
            Assert.Equal(7, data.ChannelIndex);
        }

        [Theory]
        [InlineData("OK 1\n")]
        [InlineData("Frequency;55.25;STD;2;QAM64|Date;2026-12-14|Time;10:15:00|Level;12.5;dBmV;1")]
        [InlineData("Frequency;55.25;STD;2;QAM64|Date;2026-12-14|Time;10:15:00|Level;12.5;dBmV;x|MER;35.1;dB;1|BER;1E-9;;0|Noise;-45;dBmV;|Tilt;1.2;dB;1|Hum;0.5;%;1|Constellation;ok;1|Spectrum;flat;")]
        [InlineData(null)]
        public void GivesNullForAShortOrMalformedRecord(string record)
        {
            Assert.Null(MeterData.Parse(record));
        }
    }
}
