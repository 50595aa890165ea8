using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace BrariRa.Pong
{
    //When it comes down to actually loading the sound files, we're basically
    //skipping over MediaPlayer, who has to do the same work, and loading the
    //files ourselves. Since the game has a fixed number of sound files,
    //privately storing the source attributes will not be a performance hog.        
    public class SoundManager
    {
        #region SoundManager Variables

        /// <summary>
        /// This stays null until CreateSoundManager runs. Every Instance call before that throws.
        /// </summary>
        public static SoundManager Instance = null;

        //This works when you load single cues.
        //We're restricted to XACT 2.0 otherwise
        private List<Cue> activeCues = new List<Cue>();

        private AudioEngine audioEngine;
        private SoundBank soundBank;
        private WaveBank waveBank;

        //Background music state
        private BgmState bgmState;
        private Cue currentBgmCue;
        private Bgm currentBgm;
        private bool bgmReadyToPlay;
        private BgmState previousState;

        //We'll need to map enums to cuenames
        private static Dictionary<Bgm, String> bgmCueNames; 
        private static Dictionary<SoundFX, String> fxCueNames;
        #endregion

        /// <summary>
        /// Intro means the cue is on its first play. Update replays it once it stops, which makes
        /// it loop.
        /// </summary>
        private enum BgmState
        {
            NoBgm = 0,
            Paused = 1,
            Intro = 2,
            Looping = 3
        }
        
        /// <summary>
        /// Private Constructor allows only one instance
        /// </summary>
        /// <param name="settingsFile"></param>
        /// <param name="soundBankFile"></param>
        /// <param name="waveBankFile"></param>
        private SoundManager(String settingsFile, String soundBankFile, String waveBankFile)
        {
            audioEngine = new AudioEngine(settingsFile);

            soundBank = new SoundBank(audioEngine, soundBankFile);

            waveBank = new WaveBank(audioEngine, waveBankFile);

            bgmState = BgmState.NoBgm;
        }

        /// <summary>
        /// Each call replaces the previous instance without disposing its audio engine or banks.
        /// </summary>
        public static void CreateSoundManager(String settingsFile, String soundBankFile, String waveBankFile)
        {
            Instance = new SoundManager(settingsFile, soundBankFile, waveBankFile);
        }

        //We'll need to call this in a static constructor so it gets called only once
        //That, or we'd have to check the dictionary existence everytime we need to
        //access it, which is inefficient.
        static SoundManager()
        {
            Instance = null;
            //Populate our dictionaries that map Enums to CueNames (Strings)
            bgmCueNames = new Dictionary<Bgm, String>(2);
            bgmCueNames.Add(Bgm.MenuAndLobby, "IronManTechnoBGM");
            bgmCueNames.Add(Bgm.Game, "ShoopDaWoop");

            // Several explosion effects share one cue name. The dictionary only fails on duplicate
            // keys, not duplicate values.
            fxCueNames = new Dictionary<SoundFX, string>(15);
            fxCueNames.Add(SoundFX.BallOnBall, "BallHitBall");
            fxCueNames.Add(SoundFX.BallOnPaddle, "BallHitPaddle");
            fxCueNames.Add(SoundFX.BallSpawn, "BallSpawn");
            fxCueNames.Add(SoundFX.DoubleDamagePowerup, "DoubleDamage");
            fxCueNames.Add(SoundFX.ExtensionPowerdown, "ExtensionPowerDOWN");
            fxCueNames.Add(SoundFX.ExtensionPowerup, "ExtensionPowerUP");
            fxCueNames.Add(SoundFX.GameOver, "GameOver");
            fxCueNames.Add(SoundFX.HealPowerup, "HealPowerUp");
            fxCueNames.Add(SoundFX.MenuNavigate, "MenuNavigation");
            fxCueNames.Add(SoundFX.MenuSelect, "MenuSelect");
            fxCueNames.Add(SoundFX.Pause, "PauseGame");
            fxCueNames.Add(SoundFX.PlanetExplosion1, "PlanetEXPLOSION");
            fxCueNames.Add(SoundFX.PlanetExplosion2, "PlanetEXPLOSION");
            fxCueNames.Add(SoundFX.PlanetExplosion3, "PlanetEXPLOSION");
            fxCueNames.Add(SoundFX.PowerupSpawn, "PowerUp");
            fxCueNames.Add(SoundFX.Ready, "Ready");
            fxCueNames.Add(SoundFX.IntroReticle, "IntroRecticle");
            fxCueNames.Add(SoundFX.IntroWhooshing, "Whooshing");

        }

        #region Fx Functions

        public void PauseFX()
        {
            for (int cueIndex = 0; cueIndex < activeCues.Count; cueIndex++)
            {
                if (activeCues[cueIndex].IsPlaying)
                    activeCues[cueIndex].Pause();
            }
        }
        public void StopFX()
        {
            for (int cueIndex = 0; cueIndex < activeCues.Count; cueIndex++)
            {
                if (activeCues[cueIndex].IsPlaying || activeCues[cueIndex].IsPaused)
                    activeCues[cueIndex].Stop(AudioStopOptions.Immediate);
            }
            // After clearing, paused effects can no longer be resumed.
            activeCues.Clear();
        }

        public void ResumeFX()
        {
            for (int cueIndex = 0; cueIndex < activeCues.Count; cueIndex++)
            {
                if (activeCues[cueIndex].IsPaused)
                    activeCues[cueIndex].Resume();
            }
        }

        /// <summary>
        /// This cue is not tracked, so PauseFX, ResumeFX and StopFX never affect it.
        /// </summary>
        public void PlayUninterruptibleFX(SoundFX fx)
        {
            Cue cue = soundBank.GetCue(fxCueNames[fx]);
            cue.Play();
        }

        #endregion

        /// <summary>
        /// Clears the activeCues lists of any sounds that are finished playing.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // The XACT engine has to be updated every frame for cues to advance.
            audioEngine.Update();

            //Clear out the active cues - the only audioCues that we can
            //track are FX that we've played, as Bgm is managed by the MediaPlayer
            //class.
            //Removing the ones that are done
            //we'll do FX this way until we have XACT2 (free update with windows 7)
            for (int cueIndex = 0; cueIndex < activeCues.Count; cueIndex++)
            {
                if (!activeCues[cueIndex].IsPaused && !activeCues[cueIndex].IsPlaying)
                {
                    activeCues.Remove(activeCues[cueIndex]);
                    // The next cue has moved into this index, so it is checked next.
                    cueIndex--;
                }
            }


            //IMPORTANT - must handle media player bgm state because the
            //gamehascontrol variable seems to change on its own whim.
            if (!MediaPlayer.GameHasControl)
            {
                StopBgm();
                bgmReadyToPlay = true;
                return;
            }
            


            //Restart looping music once finished with the intro
            if (bgmState == BgmState.Intro)
            {
                // A stopped cue cannot be replayed, so a fresh cue with the same name is fetched.
                if (currentBgmCue.IsStopped)
                {
                    //Re-cue for correct allocation of resources
                    currentBgmCue = soundBank.GetCue(currentBgmCue.Name);
                    bgmState = BgmState.Looping;
                    currentBgmCue.Play();
                }
            }

            // This restarts currentBgm with its intro after music was stopped. Before the first
            // PlayBgm, currentBgm holds the enum's default value.
            if (bgmReadyToPlay && bgmState == BgmState.NoBgm)
            {
                PlayBgm(currentBgm, true);
            }
        }

        #region BackgroundMusic Functions

        /// <summary>
        /// Any current cue is stopped first, so only one music cue plays at a time.
        /// </summary>
        public void PlayBgm(Bgm bgm, bool hasIntro)
        {
            //change the bgm if something is already playing
            if (currentBgmCue != null)
                StopBgm();

            bgmReadyToPlay = true;
            
            //Actually play the sound (keep public vars that will let us know what
            //we're currently playing)
            currentBgm = bgm;
            bgmState = (hasIntro) ? BgmState.Intro : BgmState.Looping;
            
            currentBgmCue = soundBank.GetCue(bgmCueNames[currentBgm]);
            currentBgmCue.Play();

        }

        public void PauseBgm()
        {
            if(currentBgmCue == null)
                return;

            if (currentBgmCue.IsStopped || currentBgmCue.IsPaused)
                return;

            // The state is saved so ResumeBgm can return to Intro or Looping and keep the
            // intro-to-loop handoff correct.
            previousState = bgmState;
            bgmState = BgmState.Paused;
            currentBgmCue.Pause();
        }

        public void ResumeBgm()
        {
            if(currentBgmCue == null)
                return;

            if (!currentBgmCue.IsPaused)
                return;

            bgmState = previousState;
            currentBgmCue.Resume();
        }

        public void StopBgm()
        {
            if (currentBgmCue == null)
                return;

            if (currentBgmCue.IsStopped)
                return;

            // StopBgm clears the ready flag, which keeps Update from restarting the music on its
            // own.
            bgmReadyToPlay = false;
            if (bgmState == BgmState.Intro)
            {
                //Stop completely deletes the cue, so we have
                //to call "GetCue" if we want to play it again.
                currentBgmCue.Stop(AudioStopOptions.Immediate);
                currentBgmCue = soundBank.GetCue(currentBgmCue.Name);
                currentBgmCue.Play();
            }
            bgmState = BgmState.NoBgm;
            // Whichever branch ran, the cue is stopped and dropped, and the state ends as NoBgm.
            currentBgmCue.Stop(AudioStopOptions.Immediate);
            currentBgmCue = null;
        }
        #endregion

        #region SoundFX Functions
        /// <summary>
        /// A missing enum entry throws KeyNotFoundException.
        /// </summary>
        public void PlayFX(SoundFX fx)
        {
            Cue cue = soundBank.GetCue(fxCueNames[fx]);
            activeCues.Add(cue);
            cue.Play();
        }

        #endregion

    }
}
