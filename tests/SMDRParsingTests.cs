/*
 * Parses fixed-column SMDR lines through RawSMDREvent into SMDREvent and checks the fields, how
 * the p mark changes the hour, and how ACDEventBase classifies a framed message.
 */
using MiVBCommon.DataObjects;
using Xunit;

namespace Tests
{
    public class SMDRParsingTests
    {
        [Fact]
        public void RecordParsesIntoItsFields()
        {
            // The expected values come from this line's columns: 01:30:05p gives hour 13, and
            // 0000:07:45 gives 7*60+45 = 465 seconds.
            var ev = new SMDREvent(new RawSMDREvent("-03/14 01:30:05p 0000:07:45 T0102   *012                           A 2345    5550100T 2346                 001   6135559876           5550100    \r"));

            Assert.Equal("-", ev.LongCall);
            Assert.Equal(3, ev.StartDateTime.Month);
            Assert.Equal(14, ev.StartDateTime.Day);
            Assert.Equal(13, ev.StartDateTime.Hour);
            Assert.Equal(7 * 60 + 45, ev.Duration);
            Assert.Equal("T0102", ev.CallingParty);
            Assert.True(ev.Attendant);
            Assert.Equal(12, ev.TimeToAnswer);
            Assert.Equal("2345", ev.CalledParty);
            Assert.Equal("T", ev.Transfer);
            Assert.Equal("2346", ev.ThirdParty);
            Assert.Equal("6135559876", ev.ANI);
            // A field that ends the line is read too.
            Assert.Equal("2003", new SMDREvent(new RawSMDREvent(" 03/14 09:00:00  0000:00:30 2002         2003                      A 2003   ")).CalledParty);
        }

        /// <summary>
        /// A p mark lifts 01 to 13 but leaves 12 at 12, and a blank mark keeps the hour as written.
        /// </summary>
        [Theory]
        [InlineData("01:30:05p", 13)]
        [InlineData("12:05:00p", 12)]
        [InlineData("12:05:00 ", 12)]
        public void APMarkAddsTwelveToHoursBeforeNoon(string time, int hour)
        {
            // Each time string is nine characters wide, mark or blank included, so the columns
            // after it stay aligned.
            var ev = new SMDREvent(new RawSMDREvent(" 03/14 " + time + " 0000:00:30 2002         2003                      A 2003    \r"));

            Assert.Equal(hour, ev.StartDateTime.Hour);
        }

        [Fact]
        public void PathReportFramesAreClassifiedByTheirFunctionLetter()
        {
            // The payload sits between the STX and ETX control characters.
            var frame = "\u0002" + "14Q0931000020030040312" + "\u0003";

            Assert.True(ACDEventBase.IsACDEvent(frame));
            Assert.Equal(ACDEventType.PathReport, ACDEventBase.GetEventType(frame));
        }
    }
}
