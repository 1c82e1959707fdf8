/*
 * Checks that the generated mountain never falls and climbs at most MAX_RIDGE_HEIGHT over any
 * RIDGE_WIDTH columns. It also checks that the mountain is steeper than SLIP_INCLINE somewhere,
 * ends in a flat 110-column summit, and differs between two worlds. Finally, it checks that Noise3
 * stays within -1 to 1, reaches past ±0.8, and moves little over small steps.
 */
using System;
using System.Linq;
using Whistlers;
using Xunit;

public class WorldTests
{
    const float SLIP_INCLINE = 1.5f; //as in Climber
    const int RIDGE_WIDTH = 20; //as in World
    const float MAX_RIDGE_HEIGHT = 35f; //as in World

    [Fact]
    public void MountainRisesWithCappedRidgesToAFlatSummit()
    {
        World world = GameTests.Start().world;
        float[] heights = world.heights;
        for (int i = 1; i < heights.Length; i++)
            Assert.True(heights[i] >= heights[i - 1], "falls at " + i);
        for (int i = RIDGE_WIDTH + 1; i < heights.Length; i++)
            Assert.True(heights[i] - heights[i - RIDGE_WIDTH] <= MAX_RIDGE_HEIGHT, "uncapped climb at " + i);
        Assert.Contains(Enumerable.Range(0, heights.Length), i => world.getSmoothedIncline(i, 2) > SLIP_INCLINE);
        Assert.All(heights.Skip(heights.Length - 110), h => Assert.Equal(heights[heights.Length - 1], h));
        // A second World is built after the first; equal arrays would mean generation gave the
        // same mountain twice.
        Assert.NotEqual(heights, new World().heights);
    }

    [Fact]
    public void NoiseSpansMinusOneToOneAndIsSmooth()
    {
        Noise3.init();
        float[] line = Enumerable.Range(0, 100000).Select(i => Noise3.noise(i * 0.05f, 0)).ToArray();
        Assert.All(line, n => Assert.InRange(n, -1f, 1f));
        Assert.Contains(line, n => n > 0.8f);
        Assert.Contains(line, n => n < -0.8f);
        for (int i = 0; i < 1000; i++)
            Assert.InRange(Noise3.noise(i * 0.37f + 0.001f, i * 0.21f) - Noise3.noise(i * 0.37f, i * 0.21f), -0.01f, 0.01f);
    }
}
