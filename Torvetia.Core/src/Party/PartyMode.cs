namespace Torvetia.Core.Party;

/// <summary>
/// Party Mode is a host-run pass-the-phone game: everyone plays on whichever
/// supported service they have installed, so no single track link can serve
/// everyone. That fact decides which services a party's tracks may query.
/// </summary>
public enum PartyMode
{
    /// <summary>
    /// The default on creation.
    /// </summary>
    Party,

    /// <summary>
    /// The host's manual override. In Solo mode queries fall back to the app's full
    /// fan-out chain.
    /// </summary>
    Solo,
}
