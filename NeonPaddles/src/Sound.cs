/*
 * Wraps the XACT audio engine, with one sound and wave bank pair for effects and another for
 * music. A single music cue is stopped and replaced as needed, and a playlist loops over cue
 * names. Load must succeed before anything else is called, and effects are placed by moving a
 * single emitter along X in front of a fixed listener. Update pumps the engine and, while a
 * playlist is active, starts the next track whenever no cue is playing. Stopping or starting music
 * blocks the caller, polling the engine in 1 ms sleeps until the cue is stopped or prepared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Threading;

namespace Neon_Paddles
{
    public class Sound
    {
        /// <summary>
        /// Largest emitter X offset; PlaySound clamps pans to ±PanScale.
        /// </summary>
        public const int PanScale = 100;

        private AudioEngine audioEngine;
        private SoundBank soundBank;
        private SoundBank musicSoundBank;
        private WaveBank waveBank;
        private WaveBank musicWaveBank;
        
        private Cue music;
        private AudioListener listener;
        private AudioEmitter emitter;

        private int _musicVolume;
        public int MusicVolume
        {
            get { return _musicVolume; }
            set 
            { _musicVolume = value;

              // Clamps to −96..6, then maps piecewise linearly to a category volume of 0..2: 0
              // gives 1, +3 gives 1.5, −48 gives 0.5, −96 gives 0.
              if (_musicVolume > 6)
              {
                  _musicVolume = 6;
              }
              else if (_musicVolume < -96)
              {
                  _musicVolume = -96;
              }

              float categoryVolume;

              if (_musicVolume == 0)
              {
                  categoryVolume = 1f;
              }

              else if (_musicVolume > 0)
              {
                  categoryVolume = _musicVolume / 6f + 1f;
              }
              else
              {
                  categoryVolume = 1f - _musicVolume / -96f;
              }

              // The end values are pinned so the extremes map to exactly 2 and 0.
              if (categoryVolume > 2f || _musicVolume == 6)
              {
                  categoryVolume = 2f;
              }
              else if (categoryVolume < 0f || _musicVolume == -96)
              {
                  categoryVolume = 0f;
              }

              // Sets the volume of the whole Music category; it needs the engine created by Load.
              audioEngine.GetCategory("Music").SetVolume(categoryVolume);
              audioEngine.Update();
            }
        }

        private List<string> _playlist = new List<string>();
        public List<string> Playlist
        {
            get { return _playlist; }
        }

        /// <summary>
        /// True while Update should advance the playlist; iPlaylistCurrent is the next entry to
        /// start.
        /// </summary>
        private bool bPlayingPlaylist;
        private int iPlaylistCurrent;        

        public Sound()
        {
            music = null;
        }

        public bool Load(string AudioEngineFileName, string WaveBankFileName, string SoundBankFileName, string WaveMusicFileName, string SoundMusicFileName)
        {
            try
            {
                // Any failure creating the engine or banks returns false and leaves listener and
                // emitter unset.
                audioEngine = new AudioEngine(AudioEngineFileName);
                waveBank = new WaveBank(audioEngine, WaveBankFileName);
                soundBank = new SoundBank(audioEngine, SoundBankFileName);
                // MonoGame DesktopGL has no XACT streaming, so the music wave bank is loaded whole.
                musicWaveBank = new WaveBank(audioEngine, WaveMusicFileName);
                musicSoundBank = new SoundBank(audioEngine, SoundMusicFileName);

                audioEngine.Update();

                music = null;
            }
            catch (Exception)
            {
                return false;
            }
            // Listener and emitter both start at the origin facing forward; PlaySound later moves
            // only the emitter.
            listener = new AudioListener();
            listener.Position = Vector3.Zero;
            listener.Forward = Vector3.Forward;
            listener.Up = Vector3.Up;
            listener.Velocity = Vector3.Zero;

            emitter = new AudioEmitter();
            emitter.Position = Vector3.Zero;
            emitter.Forward = Vector3.Forward;
            emitter.Up = Vector3.Up;
            emitter.Velocity = Vector3.Zero;

            return true;
        }
        

        public void Update()
        {
            audioEngine.Update();

            if(bPlayingPlaylist)
            {
                // When no cue is set or it has ended, Stop mode clears any old cue before starting
                // the current entry; the index then wraps to 0 after the last entry.
                if(music == null || (music != null && !music.IsPlaying))
                {
                    PlayMusic(Playlist[iPlaylistCurrent], PlayMusicMode.Stop);

                    if(++iPlaylistCurrent >= Playlist.Count)
                    {
                        iPlaylistCurrent = 0;
                    }
                }
            }
        }
        
        public Cue GetCue(string cueName)
        {
            return soundBank.GetCue(cueName);
        }

        //This function calculates the emitter position of a 3D rectangle from the pixel of the object and the screen width 
        //so that the objedt will appear in surround
        public static int ComputePan(int position, int width)
        {
            // Offset from the screen centre as a fraction of width, times PanScale, then doubled
            // by the shift. Position 1440 on width 1920 gives 480 / 1920 × 100 = 25, then 50; 0
            // gives −100 and 1920 gives 100.
            return (int)((float)(position - (width >> 1)) / width * PanScale) << 1;
        }


        public void PlaySound(string soundName, int Pan)
        {
            int pan = Pan;
            if(pan < -PanScale)
            {
                pan = -PanScale;
            }
            else if (pan > PanScale)
            {
                pan = PanScale;
            }

            // The emitter sits pan units to the side and 25 units ahead (negative Z is forward),
            // so the cue is heard from that side.
            emitter.Position = new Vector3(pan, 0f, -25.0f);
            soundBank.PlayCue(soundName, listener, emitter);
        }
        public void PlaySound(string soundName)
        {
            PlaySound(soundName, 0);
        }
        public enum PlayMusicMode
        { Stop, StopIfDifferent }
        public bool PlayMusic(string musicName, PlayMusicMode mode)
        {
            audioEngine.Update();

            // At minimum volume nothing is started and the call still reports success.
            if(this.MusicVolume == -96)
            {
                return true;
            }            

            // Stop always replaces the current cue, even with the same track; StopIfDifferent
            // keeps it when the same name is still playing.
            switch (mode)
            {
                case PlayMusicMode.Stop:
                    if (music != null)
                    {
                        music.Stop(AudioStopOptions.Immediate);
                        //blocking until fully stopped;
                        while (!music.IsStopped)
                        {
                            audioEngine.Update();
                            Thread.Sleep(1);
                        }
                        music.Dispose();
                        music = null;
                    }
                    break;
                case PlayMusicMode.StopIfDifferent:
                    if (music != null && (music.Name != musicName || !music.IsPlaying))
                    {
                        music.Stop(AudioStopOptions.Immediate);
                        //blocking until fully stopped;
                        while (!music.IsStopped)
                        {
                            audioEngine.Update();
                            Thread.Sleep(1);
                        }
                        music.Dispose();
                        music = null;
                    }
                    break;
            }
            // Reached with a cue still set only when StopIfDifferent kept the same playing track,
            // so nothing restarts.
            if (music == null)
            {
                try
                {
                    // A failing lookup of the name returns false.
                    music = musicSoundBank.GetCue(musicName);
                }
                catch (Exception)
                {
                    return false;
                }
              
                // The cue is played only after it is prepared, pumping the engine every
                // millisecond meanwhile.
                while (!music.IsPrepared)
                {
                    audioEngine.Update();
                    Thread.Sleep(1);
                }
                try
                {
                    music.Play();
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        public void StopMusic()
        {
            audioEngine.Update();

            if(music != null)
            {
                music.Stop(AudioStopOptions.Immediate);
                while(!music.IsStopped)
                {
                    audioEngine.Update();
                    Thread.Sleep(1);
                }
                music.Dispose();
                music = null;
            }
        }

        /// <summary>
        /// Only arms the playlist; its first track starts on a later Update, once no cue is
        /// playing.
        /// </summary>
        public bool PlayPlaylist()
        {
            if(Playlist.Count < 1)
            {
                return false;
            }
            bPlayingPlaylist = true;
            iPlaylistCurrent = 0;
            return true;
        }

        /// <summary>
        /// The current track keeps playing; Update just stops starting new ones.
        /// </summary>
        public void StopPlaylist()
        {
            bPlayingPlaylist = false;
        }

        public bool MixPlaylistRandomly(Random random)
        {
            if (Playlist.Count < 1)
            {
                return false;
            }

            Random rand = random;

            // A null Random is replaced by a fresh one.
            if (rand == null)
            {
                rand = new Random();
            }

            // Draws random entries from a copy and removes each, giving a random order; Remove
            // deletes the first equal string, so duplicate names keep their count.
            List<string> tempPlaylist = new List<string>(Playlist);
            Playlist.Clear();

            while(tempPlaylist.Count > 0)
            {
                string song;
                Playlist.Add(song = tempPlaylist[rand.Next(tempPlaylist.Count)]);
                tempPlaylist.Remove(song);
            }

            return true;
        }
    }
}
