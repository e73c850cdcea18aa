// Stand-in for Plugin.Maui.Audio: AudioManager.Current, IAudioManager.CreatePlayer(Stream), IAudioPlayer.
// Plain: audio plays nothing; the player prints that it plays or stops.
namespace Plugin.Maui.Audio
{
    public interface IAudioPlayer : IDisposable
    {
        bool Loop { get; set; }
        bool IsPlaying { get; }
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

        public IAudioPlayer CreatePlayer(Stream audioStream) => new SilentPlayer(audioStream);

        sealed class SilentPlayer(Stream audio) : IAudioPlayer
        {
            public bool Loop { get; set; }
            public bool IsPlaying { get; private set; }
            public void Play() { IsPlaying = true; Console.WriteLine($"[audio] plays{(Loop ? " (loop)" : "")}"); }
            public void Stop() { if (IsPlaying) Console.WriteLine("[audio] stops"); IsPlaying = false; }
            public void Dispose() { IsPlaying = false; audio.Dispose(); }
        }
    }
}
