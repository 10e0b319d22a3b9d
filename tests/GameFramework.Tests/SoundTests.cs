/*
 * Covers SoundManager's effect registration and playback and its music cross-fade. It reaches the
 * FMOD channels by reading the private channels, curMusic and newMusic fields through reflection.
 * The fade moves on only when Update is called, so UpdateUntil calls Update in a loop until a
 * condition holds or five seconds pass.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using GameFramework.Sound;
using Xunit;

namespace GameFramework.Tests
{
    public class SoundTests
    {
        static T Field<T>(string name)
        {
            // If the field name is wrong, GetField returns null and the GetValue call throws.
            return (T)typeof(SoundManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SoundManager.Instance);
        }

        static bool Playing(FMOD.Channel channel)
        {
            bool playing = false;
            // The FMOD wrapper reports through ref parameters, so these helpers turn them into
            // return values; the result code the call returns is not checked.
            channel.isPlaying(ref playing);
            return playing;
        }

        static float Volume(FMOD.Channel channel)
        {
            float volume = 0;
            channel.getVolume(ref volume);
            return volume;
        }

        /// <summary>Calls Update, as the states do each frame, until the fade timer has ticked.</summary>
        static void UpdateUntil(System.Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 5000)
            {
                SoundManager.Instance.Update();
                Thread.Sleep(10);
            }
            // Checking again after the loop makes a five-second timeout fail the test.
            Assert.True(done());
        }

        [Fact]
        public void ARegisteredEffectPlaysOnItsChannelButMusicDoesNot()
        {
            Engine.Start();
            SoundManager sound = SoundManager.Instance;
            Assert.True(sound.RegisterSound("rock.wav", "testrock", SoundType.EFFECT));
            // A second file under a name already taken is refused with false.
            Assert.False(sound.RegisterSound("bugbite.wav", "testrock", SoundType.EFFECT));

            sound.PlaySound("testrock", "testrockchannel");
            ChannelList channels = Field<ChannelList>("channels");
            Assert.True(Playing(channels.GetChannel("testrockchannel")));
            sound.PlaySound("mod1", "testmusicchannel");
            // mod1 is the track SetMusic plays below; PlaySound with it opens no channel under the
            // given name.
            Assert.Null(channels.GetChannel("testmusicchannel"));
        }

        [Fact]
        public void SetMusicToASecondTrackFadesTheFirstOutOverUpdates()
        {
            Engine.Start();
            SoundManager sound = SoundManager.Instance;
            sound.SetFadeTime(0.5f);
            sound.SetMusic("mod1");
            // Once newMusic is null the first track's fade-in is over and it is held in curMusic.
            UpdateUntil(() => Field<FMOD.Channel>("newMusic") == null);
            FMOD.Channel first = Field<FMOD.Channel>("curMusic");
            float full = Volume(first);

            sound.SetMusic("mod2");
            FMOD.Channel second = Field<FMOD.Channel>("newMusic");
            // The incoming track starts silent and rises while the outgoing one falls.
            Assert.Equal(0, Volume(second));
            UpdateUntil(() => Volume(first) < full);
            Assert.True(Playing(first));
            // Mid-fade, both volumes lie strictly between silence and full, with a 0.01 margin
            // each side.
            Assert.InRange(Volume(first), 0.01f, full - 0.01f);
            Assert.InRange(Volume(second), 0.01f, sound.Volume - 0.01f);

            UpdateUntil(() => Field<FMOD.Channel>("newMusic") == null);
            // The fade time lives on the singleton, so it is set to 2.0 for the tests that follow.
            sound.SetFadeTime(2.0f);
            // After the fade, the old channel has stopped and the new one is curMusic at the
            // manager's full Volume.
            Assert.False(Playing(first));
            Assert.Same(second, Field<FMOD.Channel>("curMusic"));
            Assert.Equal(sound.Volume, Volume(second));
        }
    }
}
