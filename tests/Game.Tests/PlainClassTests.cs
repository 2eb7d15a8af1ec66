/*
 * Exercises the plain hot-fix helpers directly, without the GameTest host. These are the
 * ProtocolBytes and ProtocolStr message codecs, the ByteHelper extension methods, the one-shot
 * Cookie store, the ClientEvent listener registry and the ordering of C. Each test writes values
 * and reads them back, comparing exact offsets, bytes or strings. The offset tests pass the read
 * position by ref, so each getter both returns a value and says where the next value starts.
 */
using System.Collections.Generic;
using System.Text;
using HotFix_Project;
using Xunit;

namespace Game.Tests
{
    public class PlainClassTests
    {
        [Fact]
        public void ProtocolBytes_reads_back_each_value_at_its_offset()
        {
            var p = new ProtocolBytes();
            // A string is stored as a 4-byte length followed by its UTF-8 bytes, so "Login" ends
            // at offset 4 + 5 = 9.
            p.AddString("Login");
            p.AddInt(-7);
            p.AddFloat(2.5f);
            p.AddInt16(5);
            p.AddInt(7);
            p.AddString("中");

            int at = 0;
            Assert.Equal("Login", p.GetString(at, ref at));
            Assert.Equal(9, at);
            Assert.Equal(-7, p.GetInt(at, ref at));
            Assert.Equal(2.5f, p.GetFloat(at, ref at));
            Assert.Equal((short)5, p.GetInt16(at, ref at));
            // 9 + 4 for the int + 4 for the float + 2 for the int16 gives 19.
            Assert.Equal(19, at);
            Assert.Equal(7, p.GetInt(at, ref at));
            Assert.Equal("中", p.GetString(at, ref at));
            Assert.Equal(p.bytes.Length, at);
            // GetName reads the leading string of the buffer.
            Assert.Equal("Login", p.GetName());
            // Encode returns the same array object, not a copy.
            Assert.Same(p.bytes, p.Encode());
        }

        [Fact]
        public void ProtocolBytes_short_buffers_answer_zero_and_leave_the_offset()
        {
            // An empty buffer answers with empty strings and 0 instead of throwing.
            var empty = new ProtocolBytes();
            Assert.Equal("", empty.GetName());
            Assert.Equal(0, empty.GetInt(0));
            Assert.Equal("", empty.GetDesc());

            var p = new ProtocolBytes();
            p.AddInt16(3);
            // end starts at -1 to show whether a getter writes it. A successful read moves it past
            // the value, and a short read leaves it untouched.
            int end = -1;
            Assert.Equal((short)3, p.GetInt16(0, ref end));
            Assert.Equal(2, end);
            end = -1;
            // Two bytes from offset 1 of a 2-byte buffer run past the end, so 0 comes back. The
            // 4-byte int and float reads fail the same way.
            Assert.Equal((short)0, p.GetInt16(1, ref end));
            Assert.Equal(0, p.GetInt(0, ref end));
            Assert.Equal(0f, p.GetFloat(0, ref end));
            Assert.Equal(-1, end);

            var s = new ProtocolBytes();
            s.AddString("abc");
            // Cutting "abc" to 5 bytes keeps the length prefix of 3 but only one character.
            // GetString gives "", while GetDesc still lists the 5 bytes in decimal, each followed
            // by a space.
            s.bytes = s.bytes[..5];
            Assert.Equal("", s.GetString(0, ref end));
            Assert.Equal(-1, end);
            Assert.Equal("3 0 0 0 97 ", s.GetDesc());
        }

        [Fact]
        public void ProtocolBytes_Decode_copies_length_bytes_from_start()
        {
            byte[] buf = { 1, 2, 3, 4, 5, 6 };
            // Decode(buf, start, length) keeps length bytes from start: from 2 with 4 gives 3, 4,
            // 5, 6.
            Assert.Equal(new byte[] { 3, 4, 5, 6 }, new ProtocolBytes().Decode(buf, 2, 4).bytes);
            Assert.Equal(new byte[] { 2, 3 }, new ProtocolBytes().Decode(buf, 1, 2).bytes);
            Assert.Equal(3, ProtocolBytes.GetLength("a中"));
        }

        [Fact]
        public void ByteHelper_writes_low_byte_first_and_formats_hex()
        {
            var b = new byte[8];
            // WriteTo stores the low byte first. -1 becomes FF FF FF FF, 0x1234 becomes 34 12, and
            // the untouched last byte stays 00.
            b.WriteTo(0, -1);
            b.WriteTo(4, (short)0x1234);
            b.WriteTo(6, (byte)0xAB);
            Assert.Equal("FFFFFFFF3412AB00", b.ToHex());
            Assert.Equal("3412", b.ToHex(4, 2));
            // The uint overload uses the same order: 0x12345678 reads back as 78563412.
            b.WriteTo(0, 0x12345678u);
            Assert.Equal("78563412", b.ToHex(0, 4));
            b.WriteTo(0, "hi");
            Assert.Equal("hi", b.Utf8ToStr(0, 2));
            // AddLengthToByteArry appends the second array after the first.
            Assert.Equal(new byte[] { 9, 1, 2 }, ByteHelper.AddLengthToByteArry(new byte[] { 9 }, new byte[] { 1, 2 }));
            // A null array formats as an empty string.
            Assert.Equal("", ByteHelper.ByteToHexStr(null));
        }

        [Fact]
        public void ProtocolStr_names_the_text_before_the_first_comma()
        {
            // Decode skips two leading bytes and takes 11. The name is the text before the first
            // comma, and the description is the whole text.
            var p = (ProtocolStr)new ProtocolStr().Decode(Encoding.UTF8.GetBytes("xxLogin,abc,1"), 2, 11);
            Assert.Equal("Login", p.GetName());
            Assert.Equal("Login,abc,1", p.GetDesc());
            Assert.Equal(Encoding.UTF8.GetBytes("Login,abc,1"), p.Encode());
            // With no comma, an empty string names itself empty.
            Assert.Equal("", new ProtocolStr { str = "" }.GetName());
        }

        [Fact]
        public void Cookie_holds_one_value_until_it_is_read()
        {
            // Cookie keeps only one key at a time: setting b drops a, and reading b clears it.
            Cookie.Set("a", 1);
            Cookie.Set("b", 2);
            Assert.Null(Cookie.Get("a"));
            Cookie.Set("b", 2);
            Assert.Equal(2, Cookie.Get("b"));
            Assert.Null(Cookie.Get("b"));
        }

        [Fact]
        public void ClientEvent_sends_to_each_listener_of_the_type_until_removed()
        {
            ClientEvent.ClearAllListeners();
            var got = new List<string>();
            // Listeners run in the order they were added. After one is removed only the other gets
            // the next message, and a type with no listeners is ignored.
            ClientEvent.DelMsgHandler one = m => got.Add("one:" + m.Key);
            ClientEvent.DelMsgHandler two = m => got.Add("two:" + m.Value[0]);
            ClientEvent.AddListener("hit", one);
            ClientEvent.AddListener("hit", two);
            ClientEvent.SendMsg("hit", new Msg("k", new object[] { 3 }));
            ClientEvent.RemoveListener("hit", one);
            ClientEvent.SendMsg("hit", new Msg("k", new object[] { 4 }));
            ClientEvent.SendMsg("miss", new Msg("k", null));
            Assert.Equal(new[] { "one:k", "two:3", "two:4" }, got);
        }

        [Fact]
        public void C_sorts_by_n_only()
        {
            // CompareTo looks only at n, so the two items with n = 7 compare equal whatever their
            // s.
            var list = new List<C> { new C { n = 7, s = "a" }, new C { n = 3, s = "b" }, new C { n = 7, s = "c" } };
            list.Sort();
            Assert.Equal(new[] { 3, 7, 7 }, list.ConvertAll(c => c.n));
            Assert.Equal(0, new C { n = 1, s = "x" }.CompareTo(new C { n = 1, s = "y" }));
        }
    }
}
