using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Whistlers;
using Xunit;

public class ClimberTests
{
    const float DT = 1 / 60f;
    const float JUMP_STRENGTH = 150; //as in Climber
    const float MIN_TRIP_SPEED = 60; //as in Climber
    const float TRIP_TIME = 1; //as in Climber

    //Starts the game, lays the ground out and stands Maria at x on it
    static Game1 StartOn(float x, Func<int, float> ground)
    {
        Game1 game = GameTests.Start();
        for (int i = 0; i < game.world.heights.Length; i++)
            game.world.heights[i] = ground(i);
        game.climber.pos = new Vector2(x, ground((int)x));
        return game;
    }

    //One frame with these keys held, as Game1.Update steps it
    static void Step(Game1 game, params Keys[] keys)
    {
        // Climber reads keys through Game1.instance, so this sets them directly. Camera, game over
        // and sound are left out.
        game.keyboardState = new KeyboardState(keys);
        game.world.Update(DT);
        game.climber.Update(DT);
    }

    [Fact]
    public void ArrowsWalkHerAndNoKeyStopsHer()
    {
        Game1 game = StartOn(40, i => 0); //flat
        Climber maria = game.climber;
        Step(game, Keys.Right);
        // First step: 30 + 120 / 60 = 32.
        float speed = maria.velocity.X;
        List<int> frames = new List<int>();
        for (int i = 0; i < 60; i++) {
            Step(game, Keys.Right);
            frames.Add(maria.animFrame);
        }
        Assert.True(maria.velocity.X > speed);
        Assert.True(maria.pos.X > 40);
        Assert.Equal(new[] { 1, 2 }, frames.Distinct().OrderBy(f => f));
        Assert.True(Enumerable.Range(1, frames.Count - 1).Count(i => frames[i] != frames[i - 1]) >= 3, "walk frames do not alternate");

        float x = maria.pos.X;
        for (int i = 0; i < 10; i++)
            Step(game, Keys.Left);
        // Math.Min snaps velocity to -30 on the first leftward frame.
        Assert.True(maria.velocity.X < 0);
        Assert.True(maria.pos.X < x);

        Step(game);
        Assert.Equal(Climber.ActionState.Stopped, maria.actionState);
        Assert.Equal(0, maria.animFrame);
        Assert.Equal(0, maria.velocity.X);
    }

    [Fact]
    public void SpaceJumpsHerUpAndSheLandsButNotWhileSlipping()
    {
        Game1 game = StartOn(40, i => 100); //flat, at height 100
        Climber maria = game.climber;
        Step(game, Keys.Space);
        Assert.Equal(Climber.GroundState.InAir, maria.groundState);
        // Gravity has not acted yet; it starts on the next update.
        Assert.Equal(JUMP_STRENGTH, maria.velocity.Y);
        // About 0.75 s, or 45 frames, in the air.
        for (int i = 0; i < 120 && maria.groundState == Climber.GroundState.InAir; i++)
            Step(game);
        Assert.Equal(Climber.GroundState.OnGround, maria.groundState);
        Assert.Equal(100, maria.pos.Y);

        //A slope of 2, steeper than SLIP_INCLINE: she slips at once, and Space does nothing
        for (int i = 0; i < game.world.heights.Length; i++)
            game.world.heights[i] = 2 * i;
        for (int i = 0; i < 2; i++) {
            // Slip is checked before the jump, and Jump is skipped while slipping.
            Step(game, Keys.Space);
            Assert.Equal(Climber.ActionState.Slipping, maria.actionState);
            Assert.Equal(Climber.GroundState.OnGround, maria.groundState);
        }
    }

    [Fact]
    public void SteepSlopeSlipsHerBackUntilGentleGroundStopsHer()
    {
        Game1 game = StartOn(215, i => Math.Min(Math.Max(i - 200, 0), 30) * 2f); //flat, then a slope of 2 (steeper than SLIP_INCLINE) from 200 to 230, then flat
        Climber maria = game.climber;
        Step(game);
        Assert.Equal(Climber.ActionState.Slipping, maria.actionState);
        List<int> frames = new List<int>();
        for (int i = 0; i < 600 && maria.actionState == Climber.ActionState.Slipping; i++) {
            Step(game);
            frames.Add(maria.animFrame);
        }
        Assert.Equal(Climber.ActionState.Stopped, maria.actionState);
        Assert.True(maria.pos.X < 200, "she did not slip back to the flat");
        Assert.Equal(new[] { 3, 4 }, frames.Distinct().OrderBy(f => f));
    }

    [Fact]
    public void RunningFastIntoARiseTripsHerUntilSheStandsUp()
    {
        Game1 game = StartOn(40, i => Math.Max(i - 150, 0) * 1.2f); //flat, then from 150 a rise of 1.2: under SLIP_INCLINE, but a trip once she runs fast
        Climber maria = game.climber;
        // On a rise of 1.2 a trip needs 2 - (v - 60) * 0.0125 < 1.2, so v must exceed 124.
        for (int i = 0; i < 600 && maria.actionState != Climber.ActionState.Tripping; i++)
            Step(game, Keys.Right);
        Assert.Equal(Climber.ActionState.Tripping, maria.actionState);
        Assert.True(maria.velocity.X > MIN_TRIP_SPEED);

        //Keys do nothing while she trips: Space does not make her jump
        float time = 0;
        List<int> frames = new List<int>();
        while (maria.actionState == Climber.ActionState.Tripping && time < 2 * TRIP_TIME) {
            Step(game, Keys.Right, Keys.Space);
            time += DT;
            frames.Add(maria.animFrame);
            Assert.Equal(Climber.GroundState.OnGround, maria.groundState);
        }
        Assert.Equal(Climber.ActionState.Stopped, maria.actionState);
        // Trip friction stops her long before she stands up.
        Assert.Equal(0, maria.velocity.X);
        // She stands on the first update where timeSinceTrip exceeds TRIP_TIME.
        Assert.InRange(time, TRIP_TIME - DT, TRIP_TIME + 2 * DT);
        // Distinct keeps first-seen order: 5 first, then 6 from 0.1 s.
        Assert.Equal(new[] { 5, 6 }, frames.Distinct());
    }

    [Fact]
    public void GustsSlowHerWalk()
    {
        Game1 game = StartOn(40, i => 0); //flat
        Assert.True(WalkWhere(game, wind => wind > 0) < WalkWhere(game, wind => wind <= 0));
    }

    //How far she walks from a new start in ten frames, the first time that the wind where she stands keeps to `wind` all along
    static float WalkWhere(Game1 game, Func<float, bool> wind)
    {
        game.keyboardState = new KeyboardState(Keys.Right);
        for (int tries = 0; tries < 10000; tries++) {
            game.NewGame();
            bool kept = true;
            for (int i = 0; i < 10; i++) {
                game.world.Update(DT);
                // Sampled before the climber moves and in cell coordinates, as Climber.Update
                // reads it.
                kept &= wind(game.world.GetWind(game.climber.pos.X / Climber.PIXEL_SIZE, game.climber.pos.Y / Climber.PIXEL_SIZE));
                game.climber.Update(DT);
            }
            if (kept)
                return game.climber.pos.X - 40;
        }
        throw new Exception("no such wind");
    }
}
