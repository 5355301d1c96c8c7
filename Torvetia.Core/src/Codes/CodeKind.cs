/*
 * What a scanned string was classified as. Unknown is pinned to 99 and the others take 0 to 3 in
 * order, so CardQr is the default value of an unassigned CodeKind.
 */
namespace Torvetia.Core.Codes;

/// <summary>
/// What kind of thing a scanned string actually is: a card QR, or a direct Spotify,
/// YouTube or Apple Music link.
/// </summary>
public enum CodeKind
{
    CardQr,            // tt? / crc:16hex / c= numeric — the common case
    SpotifyTrack,      // spotify:track:... / open.spotify.com/track/...
    YouTubeVideo,      // youtu.be/... / youtube.com/watch / YTM UUID short form (ytApp: prefix stripped), etc.
    AppleMusicSong,    // geo.music.apple.com/...cs=...  or  music.apple.com/...?i=
    Unknown = 99,
}
