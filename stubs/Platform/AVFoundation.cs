/*
 * Stand-in for Apple's AVFoundation and Foundation bindings, which exist only in the iOS workload.
 * It holds only what the preview player calls and plays no sound.
 */
namespace Foundation
{
    public sealed class NSUrl
    {
        private NSUrl() { }

        public static NSUrl FromString(string value) => new();
    }
}

namespace AVFoundation
{
    public enum AVAudioSessionCategory { Playback }

    public sealed class AVAudioSession
    {
        private static readonly AVAudioSession Shared = new();

        public static AVAudioSession SharedInstance() => Shared;
        public void SetCategory(AVAudioSessionCategory category) { }
        public void SetActive(bool active) { }
    }

    public sealed class AVPlayer
    {
        public AVPlayer(Foundation.NSUrl url) { }

        public void Play() { }
        public void Pause() { }
    }
}
