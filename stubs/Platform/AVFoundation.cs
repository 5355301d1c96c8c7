/*
 * Stand-in for Apple's AVFoundation and Foundation bindings, which exist only in the iOS workload.
 * It holds only what the preview player calls and plays no sound: the player keeps the address
 * it was given and whether it is playing.
 */
namespace Foundation
{
    public sealed class NSUrl
    {
        private NSUrl(string value) => AbsoluteString = value;

        public string AbsoluteString { get; }

        public static NSUrl FromString(string value) => new(value);
    }
}

namespace AVFoundation
{
    public enum AVAudioSessionCategory { Playback }

    public sealed class AVAudioSession
    {
        private static readonly AVAudioSession Shared = new();

        public AVAudioSessionCategory Category { get; private set; }
        public bool Active { get; private set; }

        public static AVAudioSession SharedInstance() => Shared;
        public void SetCategory(AVAudioSessionCategory category) => Category = category;
        public void SetActive(bool active) => Active = active;
    }

    public sealed class AVPlayer(Foundation.NSUrl url)
    {
        public Foundation.NSUrl Url { get; } = url;
        public bool Playing { get; private set; }

        public void Play() => Playing = true;
        public void Pause() => Playing = false;
    }
}
