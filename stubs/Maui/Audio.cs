// Stand-in for Plugin.Maui.Audio: AudioManager.Current, IAudioManager.CreatePlayer(Stream), IAudioPlayer.
// Plain: audio plays nothing; the player prints that it plays or stops.
namespace Plugin.Maui.Audio
{
    public interface IAudioPlayer : IDisposable
    {
        bool Loop { get; set; }
        void Play();
        void Stop();
    }

    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream);
    }

    public class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; } = new AudioManager();

        /// <summary>
        /// The stream is never read, only disposed along with the player, whereas the plugin
        /// decodes it to play sound.
        /// </summary>
        public IAudioPlayer CreatePlayer(Stream audioStream) => new SilentPlayer(audioStream);

        sealed class SilentPlayer(Stream audio) : IAudioPlayer
        {
            bool _playing;
            public bool Loop { get; set; }
            public void Play() { _playing = true; Console.WriteLine($"[audio] plays{(Loop ? " (loop)" : "")}"); }
            public void Stop() { if (_playing) Console.WriteLine("[audio] stops"); _playing = false; }
            public void Dispose() { _playing = false; audio.Dispose(); }
        }
    }
}
