/*
 * Turns the server's deck cards into the party engine's cards, keyed by the id that deck requests
 * exclude (the song's master id).
 */
using Torvetia.Core.Contracts;
using Torvetia.Core.Party;

namespace Torvetia.App.Services.Party;

public static class DeckProvider
{
    public static PartyCard ToCard(DeckCardDto card) => new(card.MasterSongId.ToString(), card);
}
