using System.Reflection;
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
    public void PatrolRouteEndsHaveNoNextOrPrevious()
    {
        PatrolRoute route = new GameObject("Route").AddComponent<PatrolRoute>();
        Waypoint[] points = { new GameObject("A").AddComponent<Waypoint>(), new GameObject("B").AddComponent<Waypoint>() };
        typeof(PatrolRoute).GetField("m_waypoints", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(route, points);

        Assert.Equal(2, route.WaypointCount());
        Assert.Same(points[1], route.NextWaypoint(0));
        Assert.Null(route.NextWaypoint(1));
        Assert.Equal(-1, route.NextWaypointIdx(1));
        Assert.Same(points[0], route.PreviousWaypoint(1));
        Assert.Null(route.PreviousWaypoint(0));
        Assert.Null(route.GetWaypoint(2));
    }

    [Fact]
    public void RandomRangeStaysInItsRange()
    {
        RandomRange range = new RandomRange(2f, 3f);
        Assert.Equal(2f, range.Value);
        for (int i = 0; i < 200; ++i)
        {
            range.Randomize();
            Assert.InRange(range.Value, 2f, 3f);
            Assert.InRange(range.RandomValue, 2f, 3f);
        }
    }

    [Fact]
    public void ParserPicksTheParsableByItsFirstToken()
    {
        StatsManager stats = new GameObject("Stats").AddComponent<StatsManager>();
        Parser.RegisterParsable(stats);
        stats.GetStat("EnemiesKilled").IncreaseStat(4f);

        Assert.Equal(4f, Parser.Parse("StatsManager EnemiesKilled"));
        Assert.Equal(4f, Parser.Parse("StatsManager  EnemiesKilled Level"));
        Assert.Equal("StatsManager error: Token Count", Parser.Parse("StatsManager"));
        Assert.Equal("Unknown query: Nobody Here", Parser.Parse("Nobody Here"));
        stats.AccumulateStage();
        Assert.Equal(new object[] { 0f, 4f, 4f }, Parser.Parse(new[] { "StatsManager EnemiesKilled Level", "StatsManager EnemiesKilled Stage", "StatsManager EnemiesKilled StagePersistent" }));
    }
}
