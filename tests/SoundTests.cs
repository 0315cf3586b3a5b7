/*
 * Exercises SquirrelSound on its own. Sound wires the clip arrays and runs one frame so the
 * component sets up its audio sources, one per clip. Sources then finds the source playing each
 * clip. The tests check music volume timing, that one of the two music tracks starts, and which
 * clip indices the random pickers can reach.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests : SceneTest
{
    SquirrelSound Sound(int clips)
    {
        SquirrelSound sound = Make("Squirrel").AddComponent<SquirrelSound>();
        sound.chompsClips = Clips(clips);
        sound.poisonClips = Clips(clips);
        sound.scaryClips = Clips(clips);
        sound.impactClips = Clips(clips);
        sound.boostClips = Clips(1);
        sound.warnClips = Clips(clips + 1);
        sound.turnClips = Clips(clips);
        sound.musicClips = Clips(2);
        // The five single clips share one clip object. Only the clip-array sources are looked up
        // afterwards.
        sound.flyByClip = sound.angryClip = sound.minimapClip = sound.flyawayClip = sound.laserClip = Clips(1)[0];
        PlayerLoop.Frame();
        return sound;
    }

    static AudioSource[] Sources(SquirrelSound sound, AudioClip[] clips)
    {
        // Single throws if a clip has no source or more than one, so this also checks one source
        // per clip.
        return clips.Select(c => sound.gameObject.GetComponents<AudioSource>().Single(s => s.clip == c)).ToArray();
    }

    [Fact]
    public void OneOfTwoMusicTracksStartsAndTheMusicVolumeIsAppliedEverySeventhFrame()
    {
        SquirrelSound sound = Sound(3);
        AudioSource[] music = Sources(sound, sound.musicClips);
        // musicVolume is static, so the test sets it back to 0 at the end. Dispose does not reset
        // it.
        SquirrelSound.musicVolume = 0.7f;
        PlayerLoop.Run(0.1f);
        Assert.Equal(0f, music[1].volume);
        PlayerLoop.Frame();  // the seventh
        Assert.Equal(0.7f, music[0].volume);
        Assert.Equal(0.7f, music[1].volume);
        SquirrelSound.musicVolume = 0.3f;
        PlayerLoop.Run(0.12f);
        Assert.Equal(0.7f, music[0].volume);
        PlayerLoop.Frame();
        Assert.Equal(0.3f, music[0].volume);

        Assert.DoesNotContain(music, m => m.isPlaying);
        PlayerLoop.Run(2f);
        Assert.Single(music, m => m.isPlaying);
        Assert.True(music.All(m => m.loop));
        SquirrelSound.musicVolume = 0f;
    }

    [Fact]
    public void PickersStayInTheirIndexRanges()
    {
        SquirrelSound sound = Sound(4);
        for (int i = 0; i < 200; i++)
        {
            sound.StartChomp();
            sound.StartImpact();
            sound.StartScary();
            sound.StartPoisoned();
            sound.StartWarn(1);
        }
        PlayerLoop.Run(0.4f);
        // Three clips each for chomps, impacts, scares and poison, four warnings: the last one wired never plays.
        foreach (AudioClip[] clips in new[] { sound.chompsClips, sound.impactClips, sound.scaryClips, sound.poisonClips, sound.warnClips })
        {
            AudioSource[] sources = Sources(sound, clips);
            Assert.True(sources.Take(clips.Length - 1).All(s => s.isPlaying));
            Assert.False(sources.Last().isPlaying);
        }
        // The poisoned clips play at pitch 1.25.
        Assert.All(Sources(sound, sound.poisonClips).Take(3), s => Assert.Equal(1.25f, s.pitch));

        PlayerLoop.Run(2f);
        // Four calls with four turn clips leave the fourth source silent, matching the pickers
        // above.
        for (int i = 0; i < 4; i++) sound.turnPlay();
        AudioSource[] turns = Sources(sound, sound.turnClips);
        Assert.Equal(new[] { true, true, true, false }, turns.Select(s => s.isPlaying));
    }
}
