/*
 * Walks one AudioManager through music, effects, timed cleanup and the mute switches. A second
 * manager is then made after Host.Reset on the same persistent folder, to see which switches were
 * kept.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AudioTests : GameTest
    {
        [Fact]
        public void AudioManager_plays_music_and_effects_and_keeps_its_switches()
        {
            InstallResources();
            Make<SystemHelp>()._DebugError = true;
            Make<ABLoad>();
            var audio = Make<AudioManager>();
            Host.Frame();
            // Both switches are on after the first frame.
            Assert.True(audio._IsBGM && audio._IsEffect);

            GameObject bgm = audio.CreateBGM("sound", "背景音乐");
            var music = bgm.GetComponent<AudioSource>();
            Assert.True(music.loop && music.isPlaying);
            Assert.Same(audio.transform, bgm.transform.parent);
            GameObject click = audio.CreateEffectSound("sound", "Click");
            GameObject loop = audio.CreateLoopSound("sound", "打开页面");
            GameObject silent = audio.CreateSound("sound", "关闭页面", 2, 1);
            Assert.Null(audio.CreateEffectSound("sound", "Nothing"));
            Assert.Contains("Error: Error:sound,Nothing的文件为空", Logs);

            Host.Run(1.2f); // the unplayed sound ends at once, the click after 0.3 s, each then waits a second
            Assert.False(silent);
            // The click lasts 0.3 s plus the one-second wait, 1.3 s in all, so it is still alive
            // at 1.2 s and gone by 1.4 s.
            Assert.True(click);
            Host.Run(0.2f);
            Assert.False(click);
            Assert.True(loop.GetComponent<AudioSource>().isPlaying);

            audio.MuteEffectSound();
            Host.Frame();
            Assert.False(loop);
            Assert.True(bgm);
            // While effects are muted, CreateLoopSound returns null instead of playing.
            Assert.Null(audio.CreateLoopSound("sound", "Click"));
            audio.MuteBGM();
            Assert.False(music.isPlaying);
            audio.CancelMuteBGM("sound", "背景音乐");
            Assert.True(music.isPlaying);
            // Unmuting resumes the same music object rather than making a new one.
            Assert.Same(bgm, audio._BGM);
            audio.MuteBGM();
            audio.CancelMuteEffectSound();

            // Resetting onto the same persistent folder keeps the switches: BGM was left muted and
            // effects unmuted, so with BGM off CreateBGM returns null.
            Host.Reset(Persistent, Path.Combine(RepoRoot, "003_WeatherMaker"));
            var next = Make<AudioManager>();
            Host.Frame();
            Assert.False(next._IsBGM);
            Assert.True(next._IsEffect);
            Assert.Null(next.CreateBGM("sound", "背景音乐"));
        }
    }
}
