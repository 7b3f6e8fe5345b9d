/*
 * Tests how the parser routes queries, using a registered stats manager whose name is the first
 * token of each query.
 */
using Parse_;
using UnityEngine;
using Xunit;

public class WorldRulesTests
{
    public WorldRulesTests()
    {
        Engine.Reset();
    }

    [Fact]
    public void ParserPicksTheParsableByItsFirstToken()
    {
        StatsManager stats = new GameObject("Stats").AddComponent<StatsManager>();
        Parser.RegisterParsable(stats);
        stats.GetStat("EnemiesKilled").IncreaseStat(4f);

        Assert.Equal(4f, Parser.Parse("StatsManager EnemiesKilled"));
        // A doubled space still parses, and Level names the counter.
        Assert.Equal(4f, Parser.Parse("StatsManager  EnemiesKilled Level"));
        Assert.Equal("StatsManager error: Token Count", Parser.Parse("StatsManager"));
        Assert.Equal("Unknown query: Nobody Here", Parser.Parse("Nobody Here"));
        stats.AccumulateStage();
        // After AccumulateStage the level count reads 0, while stage and persistent read 4. An
        // array gives one answer per query, in order.
        Assert.Equal(new object[] { 0f, 4f, 4f }, Parser.Parse(new[] { "StatsManager EnemiesKilled Level", "StatsManager EnemiesKilled Stage", "StatsManager EnemiesKilled StagePersistent" }));
    }
}
