/*
 * Loads the game's music and sound-effect assets and plays them with shared volume settings,
 * stereo pan and cooldowns. update advances the shared time that gates hit sounds, the per-animal
 * timers, and the counter that fades the looping rolling sound once keepRolling stops being
 * called. Hit and explosion sounds both reset the shared timer, so either one suppresses hit
 * sounds until more than wait has elapsed again. Pan values are clamped to -1..1 through capNum,
 * and values beyond that range lower the volume of explosion and animal sounds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Explodimals
{
    class Audio
    {
        /// <summary>
        /// Scales every effect played; set through VolumeChange.
        /// </summary>
        public float soundVolume;
        public float musicVolume;

        SoundEffect title;
        SoundEffect[] levelMusic;
        public SoundEffectInstance currentSong;

        SoundEffect[] hit;

        SoundEffect[] explosion;

        public SoundEffect beep;

        public SoundEffect menuMove, menuSelect, menuBack;

        public SoundEffect cakeGet;

        public SoundState win;
        
        public Audio(ContentManager content)
        {
            title = content.Load<SoundEffect>("thing");

            levelMusic = new SoundEffect[5];

            for (int i = 0; i < levelMusic.Length; i++)
            {
                levelMusic[i] = content.Load<SoundEffect>("levmus" + i);
            }

            // The title instance is created here but only starts playing when PlayMusic is called.
            currentSong = title.CreateInstance();


            explosion = new SoundEffect[4];

            for (int i = 0; i < explosion.Length; i++)
            {
                explosion[i] = content.Load<SoundEffect>("expl" + i);
            }

            hit = new SoundEffect[7];

            for (int i = 0; i < hit.Length; i++)
            {
                hit[i] = content.Load<SoundEffect>("hit" + i);
            }

            // Twenty-two clips indexed 0..21; animalTimes holds one cooldown timer per clip.
            animal = new SoundEffect[22];

            for (int i = 0; i < animal.Length; i++)
            {
                animal[i] = content.Load<SoundEffect>("animal\\" + i);
            }

            animalTimes = new float[animal.Length];

            menuMove = content.Load<SoundEffect>("menumove");
            menuSelect = content.Load<SoundEffect>("confirm");
            menuBack = content.Load<SoundEffect>("cancel");
            

            // The rolling loop is started once at volume 0 and keeps playing; keepRolling and
            // update only change its volume and pan.
            rolling = content.Load<SoundEffect>("hit7");
            roll = rolling.CreateInstance();

            roll.Volume = 0;
            roll.IsLooped = true;
            roll.Play();

            soundVolume = 0.7f;
            musicVolume = 0.4f;
        }

        /// <summary>
        /// A negative argument leaves that setting unchanged. Music volume applies to the current
        /// song at once; sound volume takes effect on the next effect played or the next
        /// rolling-volume step.
        /// </summary>
        public void VolumeChange(float m, float s)
        {
            if(m >= 0)
            {
                musicVolume = m;
                currentSong.Volume = m;
            }
            if (s >= 0)
            {
                soundVolume = s;
            }
        }

        /// <summary>
        /// n below 0 selects the title music and 0..4 a level track; any larger n returns without
        /// touching currentSong.
        /// </summary>
        public void PlayMusic(int n)
        {
            if (n < 0)
                currentSong = title.CreateInstance();
            else if (n < levelMusic.Length)
                currentSong = levelMusic[n].CreateInstance();
            else
                return;
            currentSong.IsLooped= true;
            currentSong.Volume = musicVolume;
            currentSong.Play();
        }

        float wait = 100f;
        int rollTime;

        public SoundEffect rolling;
        SoundEffectInstance roll;
        /// <summary>
        /// Resets rollTime on each call so update does not fade the loop. Volume ramps up by 0.02 x
        /// soundVolume per call until within 0.02 of v x soundVolume, then snaps to it; a higher
        /// current volume snaps down at once. Example: soundVolume 0.7 and v 1 give a target of 0.7
        /// reached in steps of 0.014. A v of 0 mutes at once and sets rollTime to 30.
        /// </summary>
        public void keepRolling(float v, float pan)
        {
            if (float.IsNaN(v))
                return;

            if (v > 1)
                v = 1;

            if (v == 0)
            {
                rollTime = 30;
                roll.Volume = 0;
                return;
            }
            
            pan = capNum(pan, 1);

            rollTime = 0;
            roll.Pan = pan;
            if (roll.Volume < (v * soundVolume) - 0.02f)
            {
                roll.Volume += soundVolume * 0.02f;
            }
            else
                roll.Volume = (v * soundVolume);
        }

        /// <summary>
        /// n 0..10 maps onto the seven hit clips, with several n sharing a clip; any other n plays
        /// nothing and leaves the cooldown untouched.
        /// </summary>
        public void PlayHitSound(int n, float pan, float vol)
        {
            if (time > wait)
            {
                pan = capNum(pan, 1);

                if (vol > 1)
                    vol = 1;
                
                int hitSound;

                switch (n)
                {
                    case 0:
                        hitSound = 0;
                        break;
                    case 1:
                        hitSound = 1;
                        break;
                    case 2:
                        hitSound = 2;
                        break;
                    case 3:
                        hitSound = 3;
                        break;
                    case 4:
                        hitSound = 6;
                        break;
                    case 5:
                        hitSound = 5;
                        break;
                    case 6:
                        hitSound = 4;
                        break;
                    case 7:
                        hitSound = 2;
                        break;
                    case 8:
                        hitSound = 1;
                        break;
                    case 9:
                        hitSound = 0;
                        break;
                    case 10:
                        hitSound = 1;
                        break;
                    default:
                        hitSound = -1;
                        break;
                }

                if (hitSound >= 0)
                {
                    hit[hitSound].Play(soundVolume * vol, 0, pan);
                    time = 0;
                }
            }
        }

        float[] animalTimes;
        float time;

        public void update(float timeElapsed)
        {
            time += timeElapsed;
            for (int i = 0; i < animalTimes.Length; i++)
            {
                animalTimes[i] += timeElapsed;
            }

            // Once rollTime passes 30, meaning that many updates without keepRolling, the loop
            // fades by 0.02 x soundVolume per update until silent.
            if (rollTime > 30)
            {
                if (roll.Volume > 0.02f * soundVolume)
                {
                    roll.Volume -= 0.02f * soundVolume;
                }
                else
                {
                    roll.Volume = 0;
                }
            }
            else
            {
                rollTime++;
            }
        }

        /// <summary>
        /// Not gated by the cooldown, but resets it. For |pan| beyond 1 volume falls as 2 - |pan|:
        /// pan 1.5 gives 0.5, and |pan| of 2 or more plays nothing.
        /// </summary>
        public void PlayExplosionSound(float pan)
        {
            float vol = 1;
            if (Math.Abs(pan) > 1)
            {
                vol = 2 - Math.Abs(pan);
            }

            if (vol > 0)
            {
                pan = capNum(pan, 1);

                explosion[Game1.rnd.Next(explosion.Length)].Play(soundVolume * vol, 0, pan);
                time = 0;
            }
        }

        SoundEffect[] animal;
        /// <summary>
        /// A negative n plays the player's own noise at 1.5 times the volume. Volume starts at 0.5
        /// and for |pan| over 1 becomes 1.5 - |pan|, so |pan| of 1.5 or more is silent. Each clip
        /// has its own cooldown.
        /// </summary>
        public void PlayAnimalSound(int n, float pan)
        {
            float vol = 0.5f;
            if (Math.Abs(pan) > 1)
            {
                vol = 1.5f - Math.Abs(pan);
            }

            if (n < 0)
            {
                vol *= 1.5f;
                n = ObjectHandler.playerNoise;
            }

            if (vol > 0 && animalTimes[n] > wait)
            {
                pan = capNum(pan, 1);

                // Next(40) yields 0..39, so pitch lies between -0.19 and 0.20.
                float pitch = (float)(20 - Game1.rnd.Next(40)) / 100;
                animal[n].Play(soundVolume * vol, pitch, pan);

                animalTimes[n] = 0;
            }
        }

        /// <summary>
        /// NaN becomes 0; otherwise n is clamped to the range -|cap|..|cap|.
        /// </summary>
        private float capNum(float n, float cap)
        {
            if (float.IsNaN(n))
                return 0;

            cap = Math.Abs(cap);

            if (n > cap)
                return cap;
            else if (n < -cap)
                return -cap;

            return n;
        }
    }
}
