/*
 * Checks that DebugManager's spine switches decide which messages reach PhoneDebug's log. Also
 * checks that ClockTimer counts and carries time, both when stepped by hand and when running on a
 * background timer.
 */
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DebugTests : GameTest
    {
        [Fact]
        public void DebugManager_switches_route_spine_messages_to_the_phone_log()
        {
            var phone = Make<PhoneDebug>();
            var debug = Make<DebugManager>();
            var mag = Make<GameMag>();
            Assert.Same(debug, DebugManager._Instance);
            Assert.Same(mag, GameMag._Inst);
            // This call comes before the switches are set, so it must not reach the phone log.
            // DebugSpineEvent below also stays off, which leaves only the attack and end lines.
            debug.DebugSpine("spine {0}", "wait");
            debug._Spine = debug._SpineEnd = true;
            debug.DebugSpine("spine {0}", "attack");
            debug.DebugSpineEnd("end {0}", 1);
            debug.DebugSpineEvent("event {0}", "hit");
            // A disabled PhoneDebug stops collecting, yet the message still reaches Logs.
            phone.enabled = false;
            Debug.Log("after");
            // m_logs is private, so the test reads it by reflection.
            string logs = (string)typeof(PhoneDebug).GetField("m_logs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(phone);
            Assert.Equal("spine attack\nend 1\n", logs);
            Assert.Contains("Log: after", Logs);
        }

        [Fact]
        public void ClockTimer_carries_seconds_into_minutes_and_hours_and_ticks_in_the_background()
        {
            Make<SystemHelp>()._DebugLog = true;
            var clock = new ClockTimer(false, 1f);
            // An update before StartTime does not count.
            clock.UpdateTime();
            Assert.Equal(0, clock._Count);
            clock.StartTime();
            // 3660 steps plus the debug step make 3661 seconds, which is 3600 + 60 + 1: one hour,
            // one minute and one second.
            for (int i = 0; i < 3660; i++) clock.UpdateTime();
            clock._IsDebug = true;
            clock.UpdateTime();
            Assert.Equal((1, 1, 1, 3661), (clock._Hour, clock._Minute, clock._Second, clock._Count));
            Assert.Contains("Log: 3661 ; 1:1:1:0", Logs);

            var back = new ClockTimer(true, 1f);
            Thread.Sleep(30);
            Assert.Equal(0, back._Count);
            back.StartTime();
            Assert.True(SpinWait.SpinUntil(() => back._Count >= 3, 5000));
            back.DestoryTime();
            // The pause lets a tick already under way finish before the count is sampled, so the
            // next pause must see no change.
            Thread.Sleep(30);
            int stopped = back._Count;
            Thread.Sleep(30);
            Assert.Equal(stopped, back._Count);

            // The background clock keeps real time, however coarse the system timer's ticks are.
            var real = new ClockTimer(true);
            real.StartTime();
            Thread.Sleep(2500);
            real.DestoryTime();
            // About 2.5 s of one-second ticks; the range allows for start and stop not lining up
            // with tick boundaries.
            Assert.InRange(real._Count, 2, 3);
        }
    }
}
