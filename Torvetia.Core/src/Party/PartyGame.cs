/*
 * The party engine: one game's players, its bag of cards still to draw, the cards drawn so far
 * (every drawn card counts as played, so it never comes back) and whose turn it is. A right
 * verdict gives the player the card, a wrong one costs a mistake; the game is over when a player
 * holds the target number of cards or, where lives are set, has used them up.
 */
using Torvetia.Core.Contracts;

namespace Torvetia.Core.Party;

/// <summary>A card of the deck as the engine keeps it: the id that deck requests exclude, and the song.</summary>
public sealed record PartyCard(string TrackId, DeckCardDto Song);

/// <summary>One game of a party or of a solo player, from its start to its winner.</summary>
public sealed class PartyGame
{
    private readonly List<PartyCard> _drawn = [];
    private readonly HashSet<string> _known = [];
    private int _turn = -1;

    public PartyMode Mode { get; private init; }
    public GameSpec Spec { get; private init; } = GameSpec.For(PartyMode.Party);
    public IReadOnlyList<PartyPlayer> Players { get; private init; } = [];

    /// <summary>The cards a player must hold to win.</summary>
    public int TargetCards { get; private init; }

    /// <summary>The mistakes a player may make before the game ends; 0: no limit.</summary>
    public int Lives { get; private init; }

    /// <summary>Cards fetched and not drawn yet, in the deck's order.</summary>
    public Queue<PartyCard> Bag { get; } = new();

    /// <summary>Every card drawn in this game, in order: its index is the card's counter.</summary>
    public IReadOnlyList<PartyCard> Drawn => _drawn;

    public IEnumerable<string> PlayedTrackIds => _drawn.Select(c => c.TrackId);

    /// <summary>Whose turn it is; null before the first turn.</summary>
    public PartyPlayer? Player => _turn < 0 ? null : Players[_turn % Players.Count];

    /// <summary>The player who reached the target, if any.</summary>
    public PartyPlayer? Winner => Players.FirstOrDefault(p => p.Cards.Count >= TargetCards);

    /// <summary>True for a game with no players (none started) too.</summary>
    public bool IsOver => Players.Count == 0 || Winner is not null || Lives > 0 && Players.Any(p => p.Mistakes >= Lives);

    public static PartyGame Start(PartyMode mode, IReadOnlyList<PartyPlayer> players, int targetCards, int lives) =>
        new() { Mode = mode, Spec = GameSpec.For(mode), Players = players, TargetCards = targetCards, Lives = lives };

    /// <summary>Passes the turn to the next player and returns that player's name.</summary>
    public string StartTurn() => Players[++_turn % Players.Count].Name;

    /// <summary>Bags the cards that are neither in the bag nor drawn already.</summary>
    public void AddCards(IEnumerable<PartyCard> cards)
    {
        foreach (var card in cards.Where(c => _known.Add(c.TrackId)))
            Bag.Enqueue(card);
    }

    /// <summary>Takes the next card out of the bag; it counts as played from here on.</summary>
    public PartyCard Draw()
    {
        var card = Bag.Dequeue();
        _drawn.Add(card);
        return card;
    }

    /// <summary>The verdict on the current player's card.</summary>
    public void Judge(PartyCard card, bool correct)
    {
        if (correct) Player!.Cards.Add(card);
        else Player!.Mistakes++;
    }
}

/// <summary>A player of one game, with the cards won and the mistakes made in it.</summary>
public sealed class PartyPlayer(string name, string? photoFile)
{
    public string Name { get; } = name;
    public string? PhotoFile { get; } = photoFile;
    public List<PartyCard> Cards { get; } = [];
    public int Mistakes { get; set; }
}

/// <summary>
/// How a game pages its deck: MinSeeds is how many requests after the first keep the starting
/// seed; TopUpLimit is the size of each page.
/// </summary>
public sealed record GameSpec(int MinSeeds, int TopUpLimit)
{
    public static GameSpec For(PartyMode mode) => new(MinSeeds: 2, TopUpLimit: 5);
}

/// <summary>What a new setup starts with.</summary>
public static class PartyDefaults
{
    public const int TargetCards = 5;
    public const int SoloMistakes = 3;
}
