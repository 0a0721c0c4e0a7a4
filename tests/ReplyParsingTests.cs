/*
 * Feeds raw byte lists to AnalyseItemReply and AnalyseCmdReply. Frames with a bad check are
 * dropped, short frames give null entries, and an unfinished tail waits in RecArray for more
 * bytes. Multi-byte fields come back reversed.
 */
using System.Collections;
using System.Linq;
using Xunit;

namespace TeachMidDll.Tests
{
    public class ReplyParsingTests
    {
        [Fact]
        public void AnalyseItemReplyParsesGoodFramesAndDropsABadCheck()
        {
            byte[] bad = Frames.Reply(0x01, 0xB2, 0x00);
            // Flipping bits of the check byte makes the sum test fail, so this frame is skipped
            // while the next one still parses.
            bad[^1] ^= 0x55;
            byte[] good = Frames.Reply(0x02, 0xA2, 0x00, 0x01, 0x02, 0x03);

            AnalyItem result = SpCmdReplyHandler.AnalyseItemReply(new ArrayList(bad.Concat(good).ToArray()));

            SpReply reply = Assert.Single(result.SpReplyItemList);
            Assert.Equal(0xA2, reply.Cmd);
            Assert.Equal(0x02, reply.Addr);
            // The three bytes after the leading 0x00 are reversed, so 01 02 03 becomes 03 02 01.
            Assert.Equal(new byte[] { 0x03, 0x02, 0x01 }, reply.Time);
            Assert.Empty(result.RecArray);
        }

        [Fact]
        public void AnalyseItemReplyKeepsAnIncompleteTailForTheNextBytes()
        {
            // The time in the first frame holds the head value 0x0B, with 0x03 two bytes on.
            byte[] first = Frames.Reply(0x01, 0xA2, 0x00, 0x0B, 0x00, 0x03);
            byte[] second = Frames.Reply(0x01, 0xB5, 0x00);

            // Only the head, address and length of the second frame are given, and they stay in
            // RecArray.
            AnalyItem result = SpCmdReplyHandler.AnalyseItemReply(new ArrayList(first.Concat(second.Take(3)).ToArray()));
            Assert.Equal(0xA2, Assert.Single(result.SpReplyItemList).Cmd);
            Assert.Equal(second.Take(3), result.RecArray.Cast<byte>());

            // Appending the rest to that same list and parsing again completes the 0xB5 frame.
            result.RecArray.AddRange(second.Skip(3).ToArray());
            result = SpCmdReplyHandler.AnalyseItemReply(result.RecArray);
            Assert.Equal(0xB5, Assert.Single(result.SpReplyItemList).Cmd);
            Assert.Empty(result.RecArray);
        }

        [Fact]
        public void AnalyseItemReplyGivesNullForAFrameTooShortForItsParserAndGoesOn()
        {
            byte[] shortStatus = Frames.Reply(0x01, 0xC9, 0x00);
            byte[] good = Frames.Reply(0x01, 0xB2, 0x00);

            AnalyItem result = SpCmdReplyHandler.AnalyseItemReply(new ArrayList(shortStatus.Concat(good).ToArray()));

            // The 0xC9 frame holds just one body byte, so its slot is null, and the 0xB2 frame
            // behind it is still read.
            Assert.Equal(new byte?[] { null, 0xB2 }, result.SpReplyItemList.Select(r => r?.Cmd));
            Assert.Empty(result.RecArray);
        }

        [Fact]
        public void AddSingleInnerCardReplyReversesNumLikeTheOtherParsers()
        {
            // Both frames carry 02 00 07 00. Each field is read reversed, giving index 00 02 and
            // num 00 07.
            byte[] added = Frames.Reply(0x01, 0xB3, 0x00, 0x02, 0x00, 0x07, 0x00);
            byte[] listed = Frames.Reply(0x01, 0xA3, 0x00, 0x03, 0x02, 0x00, 0x07, 0x00, 0x11, 0x22, 0x33, 0x44);

            SpReply reply = SpCmdReplyHandler.AnalyseCmdReply(added);

            Assert.Equal(new byte[] { 0x00, 0x02 }, reply.Index);
            Assert.Equal(new byte[] { 0x00, 0x07 }, reply.Num);
            Assert.Equal(SpCmdReplyHandler.AnalyseCmdReply(listed).Num, reply.Num);
        }
    }
}
