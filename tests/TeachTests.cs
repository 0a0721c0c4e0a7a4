using System.Collections;
using System.Linq;
using System.Threading;
using Xunit;

namespace TeachMidDll.Tests
{
    public class TeachTests
    {
        [Fact]
        public void GetlistReturnsTheLatestAnswerOfEachCardOnce()
        {
            BusinessHandler.ReceiveArray = new ArrayList();
            Teach.getlist();
            byte[] first = Frames.Cards(
                Frames.Record(104, 0x00, 5, 0x32, 0x5FFFFF),  // numeric, one digit for two before the point: no answer
                Frames.Record(101, 0x00, 1, 0x10, 0x000001),  // true/false, 01: true
                Frames.Record(102, 0x00, 2, 0x20, 0x000005),  // multiple choice, bits 0 and 2: A and C
                Frames.Record(103, 0x00, 3, 0x31, 0x123FFF)); // numeric, one digit before the point
            // The first reply arrives in two pieces; card 101 then answers again with 10: false.
            BusinessHandler.Instance_ReceiveEvent_2(null, Frames.Event(first.Take(20).ToArray()));
            BusinessHandler.Instance_ReceiveEvent_2(null, Frames.Event(first.Skip(20).ToArray()));
            Thread.Sleep(5);
            BusinessHandler.Instance_ReceiveEvent_2(null, Frames.Event(Frames.Cards(Frames.Record(101, 0x00, 4, 0x10, 0x000002))));

            string list = Teach.getlist();

            string time = @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d:\d{3}";
            Assert.Matches(@"^\[\{'cardID':'0000000102','upTime':'" + time + @"','001':'AC'\}," +
                @"\{'cardID':'0000000103','upTime':'" + time + @"','001':'1\.23'\}," +
                @"\{'cardID':'0000000101','upTime':'" + time + @"','001':'错'\}\]$", list);
            Assert.Null(Teach.getlist());
        }

        [Fact]
        public void OpenComIsFalseWhenNoListedPortAnswers()
        {
            Assert.False(Teach.openCOM());
        }
    }
}
