/*
 * Plays one chosen XACT cue per owner. The engine, wave bank and sound bank are loaded once into
 * static fields shared by every instance. ChooseSound must be called before Play, PlayWithCooldown
 * or StopPlaying, because all three use the chosen cue. Update advances the cooldown and pumps the
 * shared audio engine.
 */
using LastMinuteGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace LastMinuteGame.Core
{
    public class XACTSoundControler
    {
        private LastMinuteGame lastMinuteGame;
        private AudioListener listener;
        private AudioEmitter emitter;
        private Cue chosenCue;

        static AudioEngine audioEngine = new AudioEngine("Content/Sound/Sounds.xgs");
        static WaveBank waveBank = new WaveBank(audioEngine, "Content/Sound/Wave Bank.xwb");
        public static SoundBank SoundBank = new SoundBank(audioEngine, "Content/Sound/Sound Bank.xsb");

        public Cooldown SoundCooldown {get;set;} // is started when the sound in this object is played with cooldown

        static bool audioOn = true;

        public XACTSoundControler(LastMinuteGame lastMinuteGame, Cooldown soundCooldown)
        {
            this.lastMinuteGame = lastMinuteGame;
            // The listener is always taken from the first camera.
            listener = lastMinuteGame.Cameras[0].Listener;
            emitter = new AudioEmitter();
            this.SoundCooldown = soundCooldown;
        }

        public void ChooseSound(string name)
        {
            // Replaces any earlier cue without stopping it.
            chosenCue = SoundBank.GetCue(name);
        }

        public void Play()
        {
            if (audioOn && !chosenCue.IsPlaying)
                chosenCue.Play();
        }

        public void PlayWithCooldown()
        {
            // Entity passes game.SoundCooldown to every controller it creates. Starting the timer
            // here therefore blocks those other controllers as well until the cooldown elapses.
            if (audioOn && SoundCooldown.CanUse)
            {
                SoundCooldown.StartTimer();
                chosenCue.Play();
            }
        }

        public void StopPlaying()
        {
            if(chosenCue.IsPlaying)
                chosenCue.Stop(AudioStopOptions.Immediate);
        }

        public void Update(GameTime gameTime)
        {
            SoundCooldown.Update(gameTime, false);

            // The engine is pumped only once a cue has been chosen.
            if (chosenCue != null)
                audioEngine.Update();
        }
    }
}
