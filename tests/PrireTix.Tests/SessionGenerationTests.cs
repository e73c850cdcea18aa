/*
 * Checks round generation, combinations and the display layout on plain objects, without starting
 * the app. Each test shares one SessionGenerationService and one GameSession across its Draw
 * calls, so rounds build on the players' history. xUnit makes a new instance per test, so each
 * test starts with an empty session. Results are compared through the games, resting players and
 * per-player counters.
 */
using System.Collections.ObjectModel;
using PrireTix.Controls.Util;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Services;

namespace PrireTix.Tests;

public class SessionGenerationTests
{
    readonly SessionGenerationService _service = new();
    readonly GameSession _session = new();

    /// <summary>
    /// Names are P0, P1 and so on; gender alternates between the first two Gender values by index.
    /// </summary>
    static ObservableCollection<SessionPlayer> Players(params int[] skills) =>
        [.. skills.Select((skill, i) => new SessionPlayer(new Player { Name = $"P{i}", Gender = (Gender)(i % 2), SkillLevel = skill }))];

    /// <summary>
    /// Skills cycle 3, 4, 5, 6 by index.
    /// </summary>
    static ObservableCollection<SessionPlayer> Players(int count) => Players([.. Enumerable.Range(0, count).Select(i => i % 4 + 3)]);

    GameRound Draw(ObservableCollection<SessionPlayer> players, int courts = 2, SessionFormat format = SessionFormat.Doubles, bool mixed = false, bool balance = true) =>
        _service.GenerateRound(_session, players,
            new SessionSettings { CourtCount = courts, Format = format, BalanceSkills = balance, PreferMixedGames = mixed });

    static IEnumerable<SessionPlayer> Playing(GameRound round) => round.Games.SelectMany(g => g.AllPlayers);

    /// <summary>
    /// Singles with 5 players fills only two courts and rests one; doubles with 10 on 3 courts
    /// gives two games of four and a third court of two; 12 on 2 courts leaves four resting.
    /// </summary>
    [Theory]
    [InlineData(SessionFormat.Singles, 5, 3, new[] { 2, 2 })]
    [InlineData(SessionFormat.Doubles, 10, 3, new[] { 4, 4, 2 })]
    [InlineData(SessionFormat.Doubles, 12, 2, new[] { 4, 4 })]
    public void GamesFillTheCourtsByFormatUpToTheCourtCount(SessionFormat format, int count, int courts, int[] sizes)
    {
        var players = Players(count);

        var round = Draw(players, courts, format);

        Assert.Equal(sizes, round.Games.Select(g => g.AllPlayers.Count()));
        Assert.All(round.Games, g => Assert.Equal(g.Side1.Players.Count, g.Side2.Players.Count));
        Assert.Equal(Enumerable.Range(1, sizes.Length), round.Games.Select(g => g.CourtNumber));
        // Every player appears exactly once, either playing or resting, and only those playing
        // count a game.
        Assert.Equal(players.OrderBy(p => p.Player.Name), Playing(round).Concat(round.RestingPlayers).OrderBy(p => p.Player.Name));
        Assert.All(players, p => Assert.Equal(Playing(round).Contains(p) ? 1 : 0, p.GamesPlayed));
    }

    [Fact]
    public void ThoseWhoWaitedPlayTheNextRound()
    {
        // Ten players on two doubles courts leave two resting each round, and those two must play
        // in the next one.
        var players = Players(10);
        var rested = Draw(players).RestingPlayers;

        for (var i = 0; i < 4; i++)
        {
            var round = Draw(players);
            Assert.All(rested, p => Assert.Contains(p, Playing(round)));
            rested = round.RestingPlayers;
        }
    }

    [Fact]
    public void NoPartnerRepeatsWithinFourRoundsWithTwelvePlayers()
    {
        var players = Players(12);

        var partners = Enumerable.Range(0, 4).SelectMany(_ => Draw(players, courts: 3).Games)
            .SelectMany(g => new[] { g.Side1.Players, g.Side2.Players })
            .Select(side => string.Join("+", side.Select(p => p.Player.Name).Order()))
            .ToList();

        // Three courts give six sides per round, 24 over four rounds; names are sorted so a pair
        // counts the same whichever way round it sits.
        Assert.Equal(24, partners.Count);
        Assert.Equal(partners.Count, partners.Distinct().Count());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BalancedSkillsMakeEvenTeamsAndCompetitiveOnesDoNot(bool balance)
    {
        // Skills 0, 2, 8 and 10 total 20; balanced play pairs 0 with 10 and 2 with 8 so each side
        // sums to 10, while competitive play must not.
        var game = Assert.Single(Draw(Players(0, 2, 8, 10), courts: 1, balance: balance).Games);

        Assert.Equal(balance, game.Side1.Players.Sum(p => p.Player.SkillLevel) == 10);
        Assert.Equal(balance, game.Side2.Players.Sum(p => p.Player.SkillLevel) == 10);
    }

    [Fact]
    public void PreferMixedGamesPairsAManAndAWoman()
    {
        // Four players with alternating genders give two of each, so each side can hold one of
        // each.
        var game = Assert.Single(Draw(Players(5, 5, 5, 5), courts: 1, mixed: true).Games);

        Assert.All(new[] { game.Side1, game.Side2 }, side => Assert.NotEqual(side.Players[0].Player.Gender, side.Players[1].Player.Gender));
    }

    [Fact]
    public void RegenerationPreparationRewindsTheHistoryToBeforeTheLastRound()
    {
        var players = Players(10);
        Draw(players);
        SessionGenerationService.PrepareLastRoundRegeneration(_session, players);
        Assert.Single(_session.Rounds);
        Draw(players);
        // The snapshot taken after the second draw must come back once the third draw is prepared
        // for regeneration, and the next draw is then numbered 3.
        var before = History(players);

        Draw(players);
        SessionGenerationService.PrepareLastRoundRegeneration(_session, players);

        Assert.Equal(2, _session.Rounds.Count);
        Assert.Equal(before, History(players));
        Assert.Equal(3, Draw(players).RoundNumber);
    }

    /// <summary>
    /// Each player's line joins its counters with its last partner round and opponent count against
    /// every player, itself included.
    /// </summary>
    static List<string> History(ICollection<SessionPlayer> players) =>
        [.. players.Select(p => $"{p.GamesPlayed} {p.TotalSitOuts} {p.ConsecutiveWaitRounds} {p.LastCourtNumber} {p.ConsecutiveCourtCount} "
            + string.Join(",", players.Select(o => $"{p.GetLastPartnerRound(o.Player.Id)}/{p.GetOpponentCount(o.Player.Id)}")))];

    /// <summary>
    /// 6 choose 3 is 20; a k of 0 gives one empty combination; k above n and negative k give none.
    /// </summary>
    [Theory]
    [InlineData(6, 3, 20)]
    [InlineData(4, 0, 1)]
    [InlineData(3, 4, 0)]
    [InlineData(3, -1, 0)]
    public void CombinationsNumberNChooseK(int n, int k, int count)
    {
        var combinations = CombinationGenerator.GetCombinations(Enumerable.Range(0, n).ToList(), k).ToList();

        Assert.Equal(count, combinations.Count);
        Assert.All(combinations, c => Assert.Equal(k, c.Distinct().Count()));
        Assert.Equal(count, combinations.Select(c => string.Join(",", c)).Distinct().Count());
    }

    [Fact]
    public void DisplayLayoutWithNoActiveCourtsIsOneCellAtTheFittingScale()
    {
        // With zero active courts the layout is a single cell, and its scale is compared with 2.0
        // to three decimal places.
        var layout = DisplayLayoutCalculator.Calculate(760, 440, 0, 380, 110);

        Assert.Equal((1, 1), (layout.Rows, layout.Columns));
        Assert.Equal(2.0, layout.ContentScale, 3);
    }
}
