/*
 * Builds each round of a session by choosing who plays on which court, then records the round into
 * every player's history so later rounds can weigh it. GenerateRound takes the players whose
 * status makes them available and orders them with PrioritisePlayers. It then either fills singles
 * courts directly, or runs FindBestRound, a memoised beam search that picks groups of four one
 * court at a time, and fills any leftover courts with singles. Candidates are scored by summing
 * weighted terms for waiting, expected-games shortfall, partner and opponent repeats, skill
 * balance and mixed teams. ApplyRoundHistory must run once per round, in round order, because wait
 * counts, partner rounds and court streaks build on the previous round;
 * PrepareLastRoundRegeneration rebuilds that state by replaying the rounds it keeps.
 */
using PrireTix.Models;
using PrireTix.Models.Enums;
using System.Collections.ObjectModel;

namespace PrireTix.Services;

public class SessionGenerationService
{
    /// <summary>
    /// Weights are score points where higher scores win, so bonuses are added and penalties
    /// subtracted, each multiplied by the relevant count or difference.
    /// </summary>
    private const int WAIT_WEIGHT = 100;
    private const int PARTNER_REPEAT_WEIGHT = 50;
    private const int OPPONENT_REPEAT_WEIGHT = 25;
    private const int SKILL_SPREAD_WEIGHT = 20;
    private const int TEAM_IMBALANCE_WEIGHT = 50;
    private const int MIXED_GROUP_BONUS = 15;
    private const int MIXED_TEAM_BONUS = 10;
    private const int COMPETITIVE_SKILL_GROUP_WEIGHT = 20;
    /// <summary>
    /// Flat bonus added once per player who is still below their expected game count, equal to five
    /// units of WAIT_WEIGHT.
    /// </summary>
    private const int EXPECTED_GAMES_PRIORITY_BONUS = 500;
    /// <summary>
    /// Caps how many non-waiting players GetCandidateGroups draws from; with nobody waiting, 16
    /// players give at most C(16,4) = 1820 groups.
    /// </summary>
    private const int MAX_CANDIDATE_POOL = 16;

    /// <summary>
    /// Beam width of FindBestRound: only this many top-scoring groups per court level are expanded
    /// recursively.
    /// </summary>
    private int _maxCandidates = 5;

    /// <summary>
    /// Memo of FindBestRound results keyed by the sorted player ids and the courts left; settings,
    /// round number and the partner-rule flag stay fixed within one GenerateRound call, so the key
    /// leaves them out.
    /// </summary>
    private readonly Dictionary<string, RoundSelectionResult> _roundCache = new();

    public GameRound GenerateRound(GameSession session, ObservableCollection<SessionPlayer> players, SessionSettings settings)
    {
        // Cleared first because cached scores were computed from the previous round's histories.
        _roundCache.Clear();

        // Round numbers are 1-based and derived from the count of stored rounds, so they stay
        // sequential after PrepareLastRoundRegeneration removes the last round.
        var round = new GameRound
        {
            RoundNumber = session.Rounds.Count + 1
        };

        // Order the players available for this round by priority.
        var availablePlayers = PrioritisePlayers(players.Where(p => p.Status == Status.Waiting || p.Status == Status.PlayingCarryOn)).ToList();

        // Reset next-round states to waiting and mark available players as playing.
        foreach (var playingLater in players.Where(p => p.Status == Status.PlayingRestNextRound))
        {
            // PrioritisePlayers has already materialised the available list, so players with these
            // next-round statuses are left out of this round even though they return to Waiting
            // here.
            playingLater.Status = Status.Waiting;
        }
        foreach (var restingLater in players.Where(p => p.Status == Status.RestingNextRound))
        {
            restingLater.Status = Status.Waiting;
        }
        foreach (var p in availablePlayers)
        {
            // Everyone available is marked as playing; those who end up resting are set back to
            // Waiting at the end.
            p.Status = Status.PlayingCarryOn;
        }

        if (settings.Format == SessionFormat.Singles)
        {
            FillSinglesGames(round, availablePlayers, settings);
        }
        else
        {
            // Doubles / Auto mode

            int maxDoublesCourts = Math.Min(settings.CourtCount, availablePlayers.Count / 4);

            // Only whole groups of four count toward doubles courts: for example, 4 courts and 14
            // available players give Math.Min(4, 14 / 4) = 3, leaving two players for a singles
            // game on court 4.
            var roundGroups = SelectRoundGroups(availablePlayers, maxDoublesCourts, settings, round.RoundNumber);

            // Create games from the best found round
            int courtNumber = 1;
            // Court numbers follow the order in which FindBestRound returned the groups; each
            // group is ordered as BuildBestGame arranged it.
            foreach (var group in roundGroups)
            {
                foreach (var player in group)
                {
                    // Removing grouped players leaves exactly the leftovers for singles and for
                    // the resting list.
                    availablePlayers.Remove(player);
                }

                round.Games.Add(new Game(courtNumber, group));

                courtNumber++;
            }

            // Fill remaining courts with singles
            FillSinglesGames(round, availablePlayers, settings, courtNumber);
        }

        // Whatever neither doubles nor singles consumed sits this round out.
        round.RestingPlayers = availablePlayers.ToList();

        // Update history + wait counts BEFORE resetting status to avoid incorrect resting classification.
        ApplyRoundHistory(session, round, players);

        // Reset current statuses to waiting for next round.
        foreach (var p in availablePlayers)
        {
            // Players who played keep PlayingCarryOn; only the resting ones return to Waiting.
            p.Status = Status.Waiting;
        }

        return round;
    }

    /// <summary>
    /// Records a finished round: game and wait counts come from round membership, the round is
    /// appended to the session, then partner, opponent and court histories are updated.
    /// </summary>
    private static void ApplyRoundHistory(
        GameSession session,
        GameRound round,
        IEnumerable<SessionPlayer> players)
    {
        // Runs over the whole player collection, so players excluded by their status also gain a
        // sit-out.
        UpdateWaitingCounts(round, players);

        session.Rounds.Add(round);

        UpdatePartnerHistory(round);
        UpdateOpponentHistory(round);
        UpdateCourtHistory(round);
    }

    private static void ResetPlayerHistory(IEnumerable<SessionPlayer> players)
    {
        foreach (var player in players)
        {
            player.ResetSessionHistory();
        }
    }

    /// <summary>
    /// Rebuilds every player's history from scratch by resetting it and re-applying each stored
    /// round in order.
    /// </summary>
    private static void ReplayHistory(GameSession session, IEnumerable<SessionPlayer> players)
    {
        ResetPlayerHistory(players);

        // Copied before clearing because ApplyRoundHistory appends each round back onto
        // session.Rounds.
        var existingRounds = session.Rounds.ToList();

        session.Rounds.Clear();

        foreach (var round in existingRounds)
        {
            ApplyRoundHistory(session, round, players);
        }
    }

    /// <summary>
    /// Removes the latest round and rewinds session history so regeneration uses the prior state.
    /// </summary>
    /// <remarks>
    /// Must be called before UI status updates when regenerating the last round.
    /// </remarks>
    public static void PrepareLastRoundRegeneration(
    GameSession session,
    IEnumerable<SessionPlayer> players)
    {
        // With zero or one round, nothing is removed or replayed, so the first round is never
        // rewound here.
        if (session.Rounds.Count < 2)
        {
            return;
        }

        // Remove the last round and rebuild from the previous state
        session.Rounds.RemoveAt(session.Rounds.Count - 1);

        ReplayHistory(session, players);
    }

    /// <summary>
    /// Adds singles games one court at a time, from startingCourtNumber up to CourtCount, while at
    /// least two players remain; for example, starting at court 4 of 4 with 3 players gives one
    /// game and leaves one player.
    /// </summary>
    private static void FillSinglesGames(GameRound round, List<SessionPlayer> availablePlayers, SessionSettings settings, int startingCourtNumber = 1)
    {
        for (int courtNum = startingCourtNumber; availablePlayers.Count >= 2 && courtNum <= settings.CourtCount; courtNum++)
        {
            var pair = SelectBestSinglesPair(availablePlayers, settings);

            foreach (var p in pair)
                availablePlayers.Remove(p);

            round.Games.Add(new Game(courtNum, pair));
        }
    }

    /// <summary>
    /// Scores every pair the combination generator yields and keeps the first highest; falls back
    /// to the first two players if no pair was produced.
    /// </summary>
    private static List<SessionPlayer> SelectBestSinglesPair(List<SessionPlayer> pool, SessionSettings settings)
    {
        List<SessionPlayer>? bestPair = null;
        int bestScore = int.MinValue;

        foreach (var combo in CombinationGenerator.GetCombinations(pool, 2))
        {
            var p1 = combo[0];
            var p2 = combo[1];

            int score = ScoreSinglesPair(p1, p2, settings);

            if (score > bestScore)
            {
                bestScore = score;
                bestPair = combo;
            }
        }

        return bestPair ?? pool.Take(2).ToList();
    }

    /// <summary>
    /// Example with PreferMixedGames on: waits of 1 and 0, two earlier meetings, skills 3 and 5 and
    /// different genders give 100 - 50 - 40 + 10 = 20.
    /// </summary>
    private static int ScoreSinglesPair(SessionPlayer p1, SessionPlayer p2, SessionSettings settings)
    {
        int score = 0;

        // Prioritize those who have waited
        score += (p1.ConsecutiveWaitRounds + p2.ConsecutiveWaitRounds) * WAIT_WEIGHT;

        // Penalize playing an opponent they already played against
        score -= p1.GetOpponentCount(p2.Player.Id) * OPPONENT_REPEAT_WEIGHT;

        // Priority for similar skill level
        int skillDiff = Math.Abs(p1.Player.SkillLevel - p2.Player.SkillLevel);
        score -= skillDiff * SKILL_SPREAD_WEIGHT;

        // Bonus for mixed pairing
        bool isMixed = p1.Player.Gender != p2.Player.Gender;
        if (settings.PreferMixedGames && isMixed)
            score += MIXED_TEAM_BONUS;

        return score;
    }

    private List<List<SessionPlayer>> SelectRoundGroups(
     List<SessionPlayer> availablePlayers,
     int doublesCourtCount,
     SessionSettings settings,
     int roundNumber)
    {
        // The 1000-point partner-gap penalty in BuildBestGame applies only when 12 or fewer
        // players are available.
        bool useHardPartnerRule = availablePlayers.Count <= 12;

        var result = FindBestRound(
            availablePlayers,
            doublesCourtCount,
            settings,
            roundNumber,
            useHardPartnerRule);

        return result.Games;
    }

    /// <summary>
    /// Yields groups of four lazily. Players with ConsecutiveWaitRounds &gt; 0 are mandatory: with
    /// four or more of them, only groups drawn entirely from them are produced; otherwise every
    /// group contains all of them plus players from the rest.
    /// </summary>
    private static IEnumerable<List<SessionPlayer>> GetCandidateGroups(List<SessionPlayer> players)
    {
        var mandatory = new List<SessionPlayer>();

        foreach (var p in players)
        {
            if (p.ConsecutiveWaitRounds > 0)
            {
                mandatory.Add(p);
            }
        }

        if (mandatory.Count >= 4)
        {
            foreach (var group in CombinationGenerator.GetCombinations(mandatory, 4))
            {
                yield return group;
            }
            yield break;
        }

        // For example, one waiting player needs 3 more, chosen from up to 15 others, giving
        // C(15,3) = 455 groups.
        int needed = 4 - mandatory.Count;

        var others = new List<SessionPlayer>(MAX_CANDIDATE_POOL - mandatory.Count);

        // Others are taken in list order, which in GenerateRound is the PrioritisePlayers order
        // and is preserved for the remaining players in recursion, so the cap keeps the earliest
        // non-waiting players.
        foreach (var p in players)
        {
            if (p.ConsecutiveWaitRounds <= 0)
            {
                others.Add(p);
                if (others.Count == MAX_CANDIDATE_POOL - mandatory.Count)
                    break;
            }
        }

        foreach (var combo in CombinationGenerator.GetCombinations(others, needed))
        {
            List<SessionPlayer> group = new(4);
            group.AddRange(mandatory);
            group.AddRange(combo);

            yield return group;
        }
    }


    /// <summary>
    /// Picks up to courtsRemaining groups that maximise the summed game score: at each level it
    /// keeps the _maxCandidates best groups, recurses on the players each one leaves, and returns
    /// the best total.
    /// </summary>
    private RoundSelectionResult FindBestRound(
        List<SessionPlayer> players,
        int courtsRemaining,
        SessionSettings settings,
        int roundNumber,
        bool useHardPartnerRule,
        int depth = 0)
    {
        // Ids are sorted so the same set of players maps to one key regardless of list order.
        string cacheKey =
            string.Join(",",
                players.Select(p => p.Player.Id)
                .OrderBy(id => id))
            + "|" + courtsRemaining;

        if (_roundCache.TryGetValue(cacheKey, out var cached))
            return cached;

        // The base case returns a zero score and is not cached.
        if (courtsRemaining == 0 || players.Count < 4)
            return new RoundSelectionResult { Score = 0 };

        var topCandidates = new List<(List<SessionPlayer> Group, int Score)>(_maxCandidates);

        int candidateCount = 0;

        foreach (var currentCombo in GetCandidateGroups(players))
        {
            candidateCount++;

            var gameResult = BuildBestGame(currentCombo, settings, roundNumber, useHardPartnerRule);

            int gameScore = gameResult.Score;

            // Groups that BuildBestGame marks with int.MinValue are never kept.
            if (gameScore == int.MinValue)
                continue;

            if (topCandidates.Count < _maxCandidates)
            {
                topCandidates.Add((gameResult.Game, gameScore));

                // Sorted descending once full, so topCandidates[^1] is always the weakest kept
                // entry.
                if (topCandidates.Count == _maxCandidates)
                    topCandidates.Sort((a, b) => b.Score.CompareTo(a.Score));
            }
            else if (gameScore > topCandidates[^1].Score)
            {
                // Example: with kept scores 90, 80, 70, 60, 50, a new 75 replaces 50, then bubbles
                // past 60 and 70 to give 90, 80, 75, 70, 60.
                topCandidates[^1] = (gameResult.Game, gameScore);

                for (int i = _maxCandidates - 1; i > 0 && topCandidates[i].Score > topCandidates[i - 1].Score; i--)
                {
                    (topCandidates[i - 1], topCandidates[i]) =
                        (topCandidates[i], topCandidates[i - 1]);
                }
            }
        }

        // Pick best branch
        var bestResult = new RoundSelectionResult
        {
            Score = int.MinValue
        };

        // Every kept group is tried, so the order of a list that never filled up, and was never
        // sorted, does not matter.
        foreach (var candidate in topCandidates)
        {
            var remaining = new List<SessionPlayer>(players.Count - 4);

            var game = candidate.Group;

            var usedPlayers = new HashSet<SessionPlayer>(game);

            foreach (var p in players)
            {
                if (!usedPlayers.Contains(p))
                    remaining.Add(p);
            }

            var remainingResult = FindBestRound(
                remaining,
                courtsRemaining - 1,
                settings,
                roundNumber,
                useHardPartnerRule,
                depth + 1);

            int totalScore = candidate.Score + remainingResult.Score;

            if (totalScore > bestResult.Score)
            {
                bestResult.Score = totalScore;
                bestResult.Games = new List<List<SessionPlayer>> { candidate.Group };
                bestResult.Games.AddRange(remainingResult.Games);
            }
        }

        // With no usable group, the score becomes 0 rather than int.MinValue, so a caller adding
        // it to its candidate's score still gets that game's own score.
        if (bestResult.Score == int.MinValue)
            bestResult.Score = 0;

        // Stored under this player set even when the score is 0.
        _roundCache[cacheKey] = bestResult;

        return bestResult;
    }


    /// <summary>
    /// Tries the three ways to split four players into two teams (positions 0-1 versus 2-3) and
    /// returns the best-scoring arrangement; on a tie, the earlier split wins.
    /// </summary>
    private static (List<SessionPlayer> Game, int Score) BuildBestGame(
    List<SessionPlayer> players,
    SessionSettings settings,
    int roundNumber,
    bool useHardPartnerRule)
    {
        SessionPlayer p0 = players[0];
        SessionPlayer p1 = players[1];
        SessionPlayer p2 = players[2];
        SessionPlayer p3 = players[3];

        var pairings = new[]
        {
        new List<SessionPlayer>{p0,p1,p2,p3},
        new List<SessionPlayer>{p0,p2,p1,p3},
        new List<SessionPlayer>{p0,p3,p1,p2}
    };

        int bestScore = int.MinValue;
        List<SessionPlayer>? bestGame = null;

        foreach (var pairing in pairings)
        {
            int p0LastPartner = pairing[0].GetLastPartnerRound(pairing[1].Player.Id);
            int p2LastPartner = pairing[2].GetLastPartnerRound(pairing[3].Player.Id);

            // A last partner round of 0 means the two never partnered, which is treated as an
            // unlimited gap.
            int p0PartnerGap = p0LastPartner == 0
                ? int.MaxValue
                : roundNumber - p0LastPartner;

            int p2PartnerGap = p2LastPartner == 0
                ? int.MaxValue
                : roundNumber - p2LastPartner;

            // A team is valid when the two were never partners or last partnered at least four
            // rounds ago; for example, in round 7 a pair last together in round 4 has gap 3 and is
            // invalid.
            bool team1Valid = p0LastPartner == 0 || p0PartnerGap >= 4;
            bool team2Valid = p2LastPartner == 0 || p2PartnerGap >= 4;

            int score = ScoreGame(
                pairing[0],
                pairing[1],
                pairing[2],
                pairing[3],
                settings,
                roundNumber);

            // Each invalid team costs 1000, a penalty rather than a ban, so a pairing can still
            // win when every split is invalid.
            if (useHardPartnerRule)
            {
                if (!team1Valid)
                    score -= 1000;

                if (!team2Valid)
                    score -= 1000;
            }

            if (score > bestScore)
            {
                bestScore = score;
                bestGame = pairing;
            }
        }

        // Reached only if no split scored above int.MinValue.
        if (bestGame == null)
        {
            return (new List<SessionPlayer>(), int.MinValue);
        }

        return (bestGame, bestScore);
    }





    /// <summary>
    /// The sit-out, wait and expected-games terms depend only on which four players are chosen, so
    /// they rank groups against each other; only the partner, opponent and arrangement terms differ
    /// between the three splits of one group.
    /// </summary>
    private static int ScoreGame(
        SessionPlayer p0,
        SessionPlayer p1,
        SessionPlayer p2,
        SessionPlayer p3,
        SessionSettings settings,
        int roundNumber)
    {
        int score = 0;

        // Fairness
        score += p0.TotalSitOuts * WAIT_WEIGHT;
        score += p1.TotalSitOuts * WAIT_WEIGHT;
        score += p2.TotalSitOuts * WAIT_WEIGHT;
        score += p3.TotalSitOuts * WAIT_WEIGHT;

        score += p0.ConsecutiveWaitRounds * WAIT_WEIGHT;
        score += p1.ConsecutiveWaitRounds * WAIT_WEIGHT;
        score += p2.ConsecutiveWaitRounds * WAIT_WEIGHT;
        score += p3.ConsecutiveWaitRounds * WAIT_WEIGHT;

        // Expected games priority
        score += GetExpectedGamesPriority(p0);
        score += GetExpectedGamesPriority(p1);
        score += GetExpectedGamesPriority(p2);
        score += GetExpectedGamesPriority(p3);

        // Partner recency penalty
        score -= PartnerRepeatPenalty(p0, p1, roundNumber);
        score -= PartnerRepeatPenalty(p2, p3, roundNumber);

        // Opponent repetition penalty
        score -= p0.GetOpponentCount(p2.Player.Id) * OPPONENT_REPEAT_WEIGHT;
        score -= p0.GetOpponentCount(p3.Player.Id) * OPPONENT_REPEAT_WEIGHT;
        score -= p1.GetOpponentCount(p2.Player.Id) * OPPONENT_REPEAT_WEIGHT;
        score -= p1.GetOpponentCount(p3.Player.Id) * OPPONENT_REPEAT_WEIGHT;

        // Pairing quality
        score -= ScoreArrangement(
            p0,
            p1,
            p2,
            p3,
            settings);

        return score;
    }

    /// <summary>
    /// Example: ExpectedGames 6 with GamesPlayed 4 gives 500; no target, or a target already met,
    /// gives 0.
    /// </summary>
    private static int GetExpectedGamesPriority(SessionPlayer player)
    {
        if (player.ExpectedGames == null)
            return 0;

        if (player.GamesPlayed >= player.ExpectedGames.Value)
            return 0;

        return EXPECTED_GAMES_PRIORITY_BONUS;
    }

    private static int PartnerRepeatPenalty(
    SessionPlayer p1,
    SessionPlayer p2,
    int currentRound)
    {
        int lastRound = p1.GetLastPartnerRound(p2.Player.Id);
        if (lastRound == 0)
            return 0;

        // The penalty shrinks with the rounds since the pair last partnered: for example, round 5
        // after partnering in round 3 gives gap 2 and a penalty of 300; gaps of 7 or more give 0.
        int gap = currentRound - lastRound;

        return gap switch
        {
            1 => 500,
            2 => 300,
            3 => 200,
            4 => 100,
            5 => 50,
            6 => 25,
            _ => 0
        };
    }
    /// <summary>
    /// Returns a penalty that ScoreGame subtracts, so a negative value from mixed-team bonuses
    /// raises the game score.
    /// </summary>
    private static int ScoreArrangement(
        SessionPlayer t1p1,
        SessionPlayer t1p2,
        SessionPlayer t2p1,
        SessionPlayer t2p2,
        SessionSettings settings)
    {
        int penalty = 0;

        int t1 = t1p1.Player.SkillLevel + t1p2.Player.SkillLevel;
        int t2 = t2p1.Player.SkillLevel + t2p2.Player.SkillLevel;

        // 1. Competitive Balance
        if (settings.BalanceSkills)
        {
            // For example, teams of 3+4 and 2+2 give |7 - 4| * 50 = 150.
            penalty += Math.Abs(t1 - t2) * TEAM_IMBALANCE_WEIGHT;
        }
        else
        {
            // Penalize arrangements where team 1 holds both or neither of the skill extremes
            int s1 = t1p1.Player.SkillLevel;
            int s2 = t1p2.Player.SkillLevel;
            int s3 = t2p1.Player.SkillLevel;
            int s4 = t2p2.Player.SkillLevel;

            int maxSkill = Math.Max(Math.Max(s1, s2), Math.Max(s3, s4));
            int minSkill = Math.Min(Math.Min(s1, s2), Math.Min(s3, s4));

            bool isTeam1AllStars = s1 == maxSkill || s2 == maxSkill;
            bool isTeam1AllBeginners = s1 == minSkill || s2 == minSkill;

            // For example, skills 5,1 versus 3,3 put both extremes in team 1 and cost 40, while
            // 5,3 versus 1,3 cost 0; if all four share one skill level, every split costs 40.
            if (isTeam1AllStars == isTeam1AllBeginners)
            {
                penalty += 40;
            }
        }

        // 2. Mixed Preference
        if (settings.PreferMixedGames)
        {
            bool t1Mixed = t1p1.Player.Gender != t1p2.Player.Gender;
            bool t2Mixed = t2p1.Player.Gender != t2p2.Player.Gender;

            if (t1Mixed) penalty -= MIXED_TEAM_BONUS;
            if (t2Mixed) penalty -= MIXED_TEAM_BONUS;
        }

        return penalty;
    }

    private static List<SessionPlayer> PrioritisePlayers(
        IEnumerable<SessionPlayer> players)
    {
        // Booleans sort true first under OrderByDescending, so players below their expected games
        // lead; a fresh Guid per player shuffles the remaining ties differently on each call.
        return players
            .OrderByDescending(p =>
                p.ExpectedGames != null &&
                p.GamesPlayed < p.ExpectedGames)
            .ThenByDescending(p => p.TotalSitOuts)

            // Then prefer consecutive wait
            .ThenByDescending(p => p.ConsecutiveWaitRounds)

            // Tie breaker for equal wait
            .ThenBy(_ => Guid.NewGuid())
            .ToList();
    }

    /// <summary>
    /// Only two-player sides record partners, so singles games add no partner history.
    /// </summary>
    private static void UpdatePartnerHistory(GameRound round)
    {
        foreach (var game in round.Games)
        {
            var t1 = game.Side1.Players.ToList();
            var t2 = game.Side2.Players.ToList();

            if (t1.Count == 2) AddPartner(t1[0], t1[1], round.RoundNumber);
            if (t2.Count == 2) AddPartner(t2[0], t2[1], round.RoundNumber);
        }
    }

    private static void AddPartner(SessionPlayer p1, SessionPlayer p2, int roundNumber)
    {
        p1.RecordPartner(p2.Player.Id, roundNumber);
        p2.RecordPartner(p1.Player.Id, roundNumber);
    }

    private static void AddOpponent(SessionPlayer p1, SessionPlayer p2)
    {
        p1.RecordOpponent(p2.Player.Id);
        p2.RecordOpponent(p1.Player.Id);
    }

    /// <summary>
    /// Records each cross-side pair in both directions: four pairs for a doubles game, one for
    /// singles.
    /// </summary>
    private static void UpdateOpponentHistory(GameRound round)
    {
        foreach (var game in round.Games)
        {
            var t1 = game.Side1.Players.ToList();
            var t2 = game.Side2.Players.ToList();

            foreach (var p1 in t1)
            {
                foreach (var p2 in t2)
                {
                    AddOpponent(p1, p2);
                }
            }
        }
    }

    /// <summary>
    /// Counts consecutive games on the same court, so court 2 twice in a row gives 2 and a move
    /// resets it to 1; resting rounds leave it untouched, since only players in games are visited.
    /// </summary>
    private static void UpdateCourtHistory(GameRound round)
    {
        foreach (var game in round.Games)
        {
            foreach (var player in game.AllPlayers)
            {
                if (player.LastCourtNumber == game.CourtNumber)
                    player.ConsecutiveCourtCount++;
                else
                    player.ConsecutiveCourtCount = 1;

                player.LastCourtNumber = game.CourtNumber;
            }
        }
    }

    /// <summary>
    /// Players in any game gain a game and clear their wait streak; everyone else extends the
    /// streak and gains a sit-out.
    /// </summary>
    private static void UpdateWaitingCounts(GameRound round, IEnumerable<SessionPlayer> players)
    {
        var playedThisRound = round.Games
            .SelectMany(g => g.AllPlayers)
            .ToHashSet();

        foreach (var p in players)
        {
            if (playedThisRound.Contains(p))
            {
                p.GamesPlayed++;
                p.ConsecutiveWaitRounds = 0;
            }
            else
            {
                p.ConsecutiveWaitRounds++;
                p.TotalSitOuts++;
            }
        }
    }
}
