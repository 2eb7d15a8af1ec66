/*
 * Exercises SystemHelp across sensitive-word masking, ID-card age checks, letter codes, time
 * parsing and comparison, random rolls, string and serialisation helpers, debug log switches,
 * touch and click handling and local port scanning. Each test calls public members, or reaches the
 * debug switches through reflection, and checks the results or the Logs collected by the GameTest
 * base class. Some state carries between steps inside one test: the PlayerPrefs word list, the
 * click swallowed after a drag or pinch, the recorded pinch distance, and the listeners that hold
 * ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SystemHelpTests : GameTest
    {
        /// <summary>
        /// xUnit builds the class once for each fact, so every test gets its own SystemHelp from
        /// the base class's Make.
        /// </summary>
        readonly SystemHelp help;
        public SystemHelpTests() { help = Make<SystemHelp>(); }

        [Fact]
        public void Sensitive_words_are_masked_with_the_longest_match_and_restart_after_a_partial_one()
        {
            // With no SensitiveWord entry in PlayerPrefs, SensitiveWordsReplace throws, while
            // GetCheckWordResult hands the text back unchanged.
            Assert.Throws<Exception>(() => help.SensitiveWordsReplace("ab"));
            Assert.Equal("abc", help.GetCheckWordResult("abc"));

            // Entries are split on '|' and come out trimmed, so ' ab ' matches as 'ab'. Two
            // entries share a prefix, which lets the longest-match rule show.
            PlayerPrefs.SetString("SensitiveWord", "ab | 逗比|逗比论坛|bc");
            // At index 0, 'a' could start 'ab', but the next 'a' breaks it. Scanning restarts at
            // index 1, where 'ab' matches and becomes two stars.
            Assert.Equal("a**", help.GetCheckWordResult("aab"));
            Assert.Equal("**a**", help.GetCheckWordResult("abaab"));
            // Both the two- and the four-character entry match at the same spot, and the longer
            // one wins, giving four stars.
            Assert.Equal("我****了", help.GetCheckWordResult("我逗比论坛了"));
            // 'ab' is masked first and the scan resumes after it, so the overlapping 'bc' is never
            // tried and 'c' stays.
            Assert.Equal("**c", help.GetCheckWordResult("abc"));
            // 'bc' matches at index 1, the second 'c' is kept, and the trailing two-character
            // entry becomes two stars.
            Assert.Equal("x**c**", help.SensitiveWordsReplace("xbcc逗比"));
            // A word found twice is reported once, in first-seen order.
            Assert.Equal(new[] { "ab", "逗比" }, help.FindSensitiveWords("ab-逗比-ab"));
            // No match gives null, not an empty array.
            Assert.Null(help.FindSensitiveWords("none"));
        }

        [Fact]
        public void ID_cards_answer_the_age_for_a_valid_18_or_15_digit_number_and_minus_one_otherwise()
        {
            DateTime now = DateTime.Now, birth = new DateTime(1980, 6, 15);
            // Age is the count of whole years, less one while this year's birthday is still ahead.
            // For example, on the day before the birthday the plain year difference drops by one.
            int age = now.Year - 1980 - (now < birth.AddYears(now.Year - 1980) ? 1 : 0);
            Assert.Equal(age, help.GetAge("1980-06-15"));
            // The 18-digit form carries the birth date as eight digits after the six-digit region
            // prefix. The age is returned only when every check passes.
            Assert.Equal(age, help.CheckIDCard("110105198006150018"));
            Assert.Equal(age, help.CheckIDCard18("110105198006150018"));
            // The 15-digit form carries a two-digit year after the same prefix. It is read as the
            // same birth year, so the age matches.
            Assert.Equal(age, help.CheckIDCard("110105800615001"));
            // Fourteen digits fit neither form and yield -1.
            Assert.Equal(-1, help.CheckIDCard("11010519800615"));
            Assert.Equal(-1, help.CheckIDCard("110105198006150015"));   // check digit
            Assert.Equal(-1, help.CheckIDCard("990105198006150018"));   // province
            Assert.Equal(-1, help.CheckIDCard("110105198013150018"));   // month 13
            Assert.Equal(-1, help.CheckIDCard("11010519800615001a"));
            // CheckIDCard15 enforces the region prefix and the digit-only rule on its own.
            Assert.Equal(-1, help.CheckIDCard15("990105800615001"));
            Assert.Equal(-1, help.CheckIDCard15("11010580061500x"));
        }

        [Fact]
        public void Letter_codes_times_rounding_and_null_words()
        {
            // Each decimal digit becomes one letter. StringToNum reverses this and drops
            // characters outside the code, so the dashes and '!' are ignored.
            Assert.Equal("ryanc", help.NumToString(12039));
            Assert.Equal(12039, help.StringToNum("r-y-a-n-c!"));
            // Letters outside the code give 0.
            Assert.Equal(0, help.StringToNum("xz"));

            // A date without a time parses as midnight, so it equals an explicit 00:00:00 but not
            // a time one second later.
            Assert.True(help.CompareTimeSome("2024-01-02", "2024-01-02 00:00:00"));
            Assert.False(help.CompareTimeSome("2024-01-02", "2024-01-02 00:00:01"));
            Assert.Equal(-1, help.TimeCompare("2024-01-01", "2024-01-02"));
            // TimeCompareIsIn includes the end date. It gives 0 inside the range, -1 before the
            // start, 1 after the end, and -2 when a date fails to parse.
            Assert.Equal(0, help.TimeCompareIsIn("2024-01-01", "2024-01-31", "2024-01-31"));
            Assert.Equal(-1, help.TimeCompareIsIn("2024-01-02", "2024-01-31", "2024-01-01"));
            Assert.Equal(1, help.TimeCompareIsIn("2024-01-01", "2024-01-31", "2024-02-01"));
            Assert.Equal(-2, help.TimeCompareIsIn("2024-01-01", "not a date", "2024-02-01"));
            Assert.False(help.IsTime("2024-13-01"));
            // DeltTime is first minus second, so one day plus one hour gives 25 hours. An
            // unparsable input gives zero.
            Assert.Equal(TimeSpan.FromHours(25), help.DeltTime("2024-01-02 01:00", "2024-01-01"));
            Assert.Equal(TimeSpan.Zero, help.DeltTime("x", "2024-01-01"));

            Assert.True(Math.Abs((DateTime.Parse(help.GetNowDataTime()) - DateTime.Now).TotalSeconds) < 2);
            Assert.True(Math.Abs(SystemHelp.GetTimeStamp() - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) < 2);
            // MathRound sends halves away from zero (2.5→3, −2.5→−3). Math.Round's default
            // banker's rounding would give 2 and −2.
            Assert.Equal(new[] { 3.0, -3.0, 2.0 }, new[] { 2.5f, -2.5f, 2.4f }.Select(help.MathRound));
            // The words nil and null in these casings count as null. A destroyed Unity object does
            // too, through Unity's overloaded equality.
            Assert.All(new object[] { null, "nil", "null", "Null", "NULL" }, o => Assert.True(help.ObjectIsNull(o)));
            var live = new GameObject("x");
            Assert.False(help.ObjectIsNull(live));
            UnityEngine.Object.DestroyImmediate(live);
            Assert.True(help.ObjectIsNull(live));
        }

        [Fact]
        public void Drops_are_certain_at_one_never_at_zero_and_by_chance_between()
        {
            // All three drop rolls are held to the same contract.
            var drops = new Func<float, bool>[] { help.IsDropItem, help.IsDropItem2, help.IsDropItem3 };
            foreach (var drop in drops)
            {
                Assert.True(drop(1f));
                Assert.False(drop(0f));
                // A wide 15–85 band over 100 rolls at 0.5 keeps a chance failure unlikely.
                int hits = Enumerable.Range(0, 100).Count(_ => drop(0.5f));
                Assert.InRange(hits, 15, 85);
            }
            // GetIntNum excludes its upper bound: (3, 4) can only give 3, and 200 draws of (0, 3)
            // must cover exactly 0, 1 and 2.
            Assert.Equal(3, SystemHelp.GetIntNum(3, 4));
            Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(0, 200).Select(_ => SystemHelp.GetIntNum(0, 3)).Distinct().OrderBy(i => i));
            // RandomInt also excludes its max, while RandomFloat stays within [1, 2].
            Assert.Equal(new[] { 0, 1 }, Enumerable.Range(0, 200).Select(_ => help.RandomInt(0, 2)).Distinct().OrderBy(i => i));
            Assert.All(Enumerable.Range(0, 200).Select(_ => help.RandomFloat(1f, 2f)), f => Assert.InRange(f, 1f, 2f));
        }

        /// <summary>
        /// A serialisable type holding a value and a list, used for the byte round trip.
        /// </summary>
        [Serializable] class Saved { public int Coins; public List<string> Names; }

        [Fact]
        public void String_helpers_md5_serialising_and_debug_switches()
        {
            Assert.True(help.IsNumAndEnCh("Ab12"));
            Assert.False(help.IsNumAndEnCh("Ab_12"));
            Assert.True(help.CheckString("ab中"));
            Assert.False(help.CheckString("abc"));
            Assert.True(help.IsChinese('中'));
            Assert.True(help.IsHaveOther("中a1"));
            Assert.False(help.IsHaveOther("a b"));
            Assert.Equal("a\nb\nc", help.CharLine("abc"));
            Assert.Equal(new[] { "a", "中" }, help.StringLines("a中"));
            Assert.Equal(new[] { 'a', 'b' }, help.StringToChar("ab"));
            Assert.Equal(-12, help.StringToInt("-12"));
            Assert.Equal(1.5f, help.StringToFloat("1.5"));
            // SpiltMoves splits only on the full-width comma and keeps the ASCII comma inside the
            // item.
            Assert.Equal(new[] { "1,2", "3" }, help.SpiltMoves("1,2，3"));
            // SplitString keeps the empty piece between two adjacent separators.
            Assert.Equal(new[] { "aa", "", "bb" }, help.SplitString("aa,,bb", ","));
            Assert.Equal(new[] { 5, 7 }, help.SplitStringToNum("5::7", "::"));
            // SplitStringNum honours a multi-character separator and picks the piece at a
            // zero-based index.
            Assert.Equal("7", help.SplitStringNum("5::7", "::", 1));
            Assert.True(help.StartWith("ui://x", "ui://"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", help.GetMD5("abc"));

            byte[] bytes = help.ObjectToBytes<Saved>(new Saved { Coins = 7, Names = new List<string> { "a" } });
            Saved back = help.BytesToObject<Saved>(bytes);
            Assert.Equal(7, back.Coins);
            Assert.Equal(new[] { "a" }, back.Names);
            // Keeping the first 20 bytes and padding with zeros corrupts the stream. BytesToObject
            // then answers null instead of throwing.
            Assert.Null(help.BytesToObject<Saved>(bytes.Take(20).Concat(new byte[40]).ToArray()));
            // A GameObject cannot be serialised, so ObjectToBytes answers null.
            Assert.Null(help.ObjectToBytes<GameObject>(new GameObject("unserialisable")));

            // Each name X pairs a public method DebugX(format, args) with a public bool field
            // _DebugX that gates it.
            var switches = new[] { "Log", "Warning", "Error", "ProName", "ProNameMessage", "NetMessage", "NetMessageLength",
                "NetMessageLastName", "IPAndLength", "KCP", "ABLoad" };
            foreach (string s in switches)
            {
                // Each method is called once while its switch is off and once after it is turned
                // on, so only the 'on' line may reach the log.
                var method = typeof(SystemHelp).GetMethod("Debug" + s);
                method.Invoke(help, new object[] { "off {0}", new object[] { s } });
                typeof(SystemHelp).GetField("_Debug" + s).SetValue(help, true);
                method.Invoke(help, new object[] { "on {0}", new object[] { s } });
            }
            // Log lines start with 'Kind: '. Skipping past the colon and its space leaves the
            // formatted text, which shows that every switch logged only its 'on' line, in call
            // order.
            Assert.Equal(switches.Select(s => "on " + s), Logs.Select(l => l.Substring(l.IndexOf(':') + 2)));
            // 'Warning: on ' is 12 characters and 'Error: on ' is 10, so each substring leaves the
            // switch name. Only DebugWarning logs as a warning, while DebugError, DebugIPAndLength
            // and DebugKCP log as errors.
            Assert.Equal(new[] { "Warning" }, Logs.Where(l => l.StartsWith("Warning")).Select(l => l.Substring(12)));
            Assert.Equal(new[] { "Error", "IPAndLength", "KCP" }, Logs.Where(l => l.StartsWith("Error")).Select(l => l.Substring(10)));
        }

        [Fact]
        public void Touch_and_click_find_the_layer_13_collider_and_move_the_camera()
        {
            var camera = Make<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            var target = Make<BaseManager>();
            // The target sits on layer 13 with a 2D collider. The other collider stays on the
            // default layer, so ClickBase must ignore it.
            target.gameObject.layer = 13;
            target.gameObject.AddComponent<BoxCollider2D>();
            target.transform.position = new Vector3(1, 1, 0);
            var other = new GameObject("OtherLayer").AddComponent<BoxCollider2D>();
            other.transform.position = new Vector3(-1, -1, 0);
            Vector3 onTarget = camera.WorldToScreenPoint(new Vector3(1, 1, 0)), onOther = camera.WorldToScreenPoint(new Vector3(-1, -1, 0));
            // ClickToWorld maps the screen point back onto the z = 0 plane.
            Assert.Equal(new Vector3(1, 1, 0), help.ClickToWorld(camera, onTarget));

            Input.Click(0, onTarget);
            Assert.Same(target, help.ClickBase(camera));
            // A null camera yields null instead of throwing.
            Assert.Null(help.ClickBase(null));
            Input.Click(0, onOther);
            Assert.Null(help.ClickBase(camera));

            // The 0.5 s frame sets the delta time that scales the drag.
            Host.Frame(0.5f);
            Input.touches = new[] { new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(2, -30) } };
            // The expected (−1, 5, −10) fits moving opposite the finger by delta × speed × 0.5 s.
            // x = 0 − 2 × 1 × 0.5 = −1, and y = 30 × 0.5 = 15 is clamped to the upper bound 5. z
            // is kept.
            Assert.Equal(new Vector3(-1, 5, -10), help.SingleMoveTouch(camera, 1f, 5, -5, 5, -5));
            Input.Click(0, onTarget);
            Assert.Null(help.ClickBase(camera));   // the drag swallows the click, once
            Assert.Same(target, help.ClickBase(camera));

            // The first two-finger frame only records the 100-pixel spread and returns the
            // starting 5.
            Input.touches = new[] { new Touch { phase = TouchPhase.Moved, position = new Vector2(0, 0) }, new Touch { position = new Vector2(100, 0) } };
            Assert.Equal(5f, help.DoubleTouch(camera, 2f, 6, 2));
            Input.touches[1].position = new Vector2(200, 0);
            // Spreading to 200 pixels gives 3. Pinching back to 100 would pass the max and is held
            // at 6; the min is 2.
            Assert.Equal(3f, help.DoubleTouch(camera, 2f, 6, 2));
            Input.touches[1].position = new Vector2(100, 0);
            Assert.Equal(6f, help.DoubleTouch(camera, 2f, 6, 2));
            // A pinch swallows the next click just as a drag does.
            Assert.Null(help.ClickBase(camera));
            Input.touches = new Touch[0];
            Assert.Equal(5f, help.DoubleTouch(camera, 2f, 6, 2));
            // With no touches, the drag leaves the camera where it is.
            Assert.Equal(camera.transform.position, help.SingleMoveTouch(camera, 1f, 5, -5, 5, -5));

            // Ray2d starts at the transform's position and normalises the direction, so (0, 3)
            // becomes (0, 1).
            var ray = help.Ray2d(target.transform, new Vector2(0, 3));
            Assert.Equal(new Vector2(1, 1), ray.origin);
            Assert.Equal(new Vector2(0, 1), ray.direction);
            // DebugDrawRay draws only while _DebugDrawRay is set, and each drawing shows up as one
            // log line.
            help.DebugDrawRay(ray, 2f);
            Assert.DoesNotContain(Logs, l => l.Contains("DrawRay"));
            help._DebugDrawRay = true;
            help.DebugDrawRay(ray, 2f);
            Assert.Single(Logs, l => l.Contains("DrawRay"));
        }

        [Fact]
        public void Ports_held_by_listeners_are_used_and_skipped()
        {
            // Port 0 lets the OS pick free ports. The UDP client is released by using, and the TCP
            // listener in the finally block.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            try
            {
                int tcpPort = ((IPEndPoint)tcp.LocalEndpoint).Port, udpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                // PortIsUsed reports both TCP listeners and UDP endpoints.
                var used = help.PortIsUsed().Cast<int>().ToList();
                Assert.Contains(tcpPort, used);
                Assert.Contains(udpPort, used);
                Assert.False(help.PortIsAvailable(tcpPort));

                // GetFirstAvailablePort scans 5000–5999 and returns the lowest free port, so
                // holding that port must push the next answer higher.
                int first = help.GetFirstAvailablePort();
                Assert.InRange(first, 5000, 5999);
                Assert.True(help.PortIsAvailable(first));
                var held = new TcpListener(IPAddress.Loopback, first);
                held.Start();
                try
                {
                    Assert.False(help.PortIsAvailable(first));
                    Assert.InRange(help.GetFirstAvailablePort(), first + 1, 5999);
                }
                finally { held.Stop(); }
            }
            finally { tcp.Stop(); }
        }
    }
}
