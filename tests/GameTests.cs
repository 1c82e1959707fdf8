using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Whistlers;
using Xunit;

//Game1.instance and World.instance are static: one game at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    //The games stay undisposed and referenced: disposing one shuts MonoGame's sound down for good, and finalizing one breaks the next one's window
    static List<Game1> games = new List<Game1>();

    //Starts the game as Program does, for one frame
    public static Game1 Start()
    {
        Game1 game = new Game1();
        games.Add(game);
        // RunOneFrame runs Initialize, LoadContent and one Update and Draw.
        game.RunOneFrame();
        return game;
    }

    [Fact]
    public void StartLoadsEverythingAndPutsMariaAtTheFoot()
    {
        Game1 game = Start();
        Assert.Equal(Game1.SCREEN_WIDTH, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
        Assert.Equal(Game1.SCREEN_HEIGHT, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
        Assert.True(game.GraphicsDevice.PresentationParameters.IsFullScreen);
        Assert.All(new object[] { game.testTexture, game.layer1Texture, game.layer2Texture, game.skyTexture, game.snowTexture, game.cloudsTexture, game.mariaTexture, game.ericTexture, game.ericMariaTexture, game.flagTexture,
            game.jumpSound, game.slipSound, game.stepSound, game.tripSound, game.victorySound, game.windSound }, Assert.NotNull);
        Assert.Same(game.world, World.instance);
        Assert.Equal(40, game.climber.pos.X);
    }

    [Fact]
    public void CameraFollowsInsideTheDeadZoneAndStaysInsideTheWorld()
    {
        Game1 game = Start();
        float worldEnd = game.world.heights.Length * Climber.PIXEL_SIZE;
        for (int i = -100; i < 100; i++) {
            //She runs up to just below the summit, then back down
            game.climber.pos.X = (100 - Math.Abs(i)) * 38.8f;
            game.RunOneFrame();
            float x = game.climber.pos.X * Climber.PIXEL_SIZE + Game1.CAMERA_OFFSET.X;
            Assert.InRange(game.cameraPos.X, Game1.SCREEN_WIDTH / 2, worldEnd - Game1.SCREEN_WIDTH / 2);
            // The dead-zone bound only holds where the world edges do not clamp the camera.
            if (game.cameraPos.X > Game1.SCREEN_WIDTH / 2 && game.cameraPos.X < worldEnd - Game1.SCREEN_WIDTH / 2)
                Assert.InRange(game.cameraPos.X, x - Game1.CAMERA_DEADZONE.X, x + Game1.CAMERA_DEADZONE.X);
        }
    }

    [Fact]
    public void PassingTheSummitEndsTheGameAndExitsThreeSecondsLater()
    {
        Game1 game = Start();
        //She flies over the line
        game.climber.groundState = Climber.GroundState.InAir;
        game.climber.pos = new Vector2(game.world.heights.Length - 110 + 1, game.world.heights[game.world.heights.Length - 1] + 50);
        game.climber.velocity = new Vector2(100, 100);
        game.RunOneFrame();
        Assert.True(game.gameOver);
        Vector2 pos = game.climber.pos;

        Stopwatch watch = Stopwatch.StartNew();
        // Run keeps looping until Update calls Exit, three seconds after the win.
        game.Run();
        Assert.InRange(watch.Elapsed.TotalSeconds, 3 - 0.1, 4);
        // An unchanged position shows Climber.Update no longer runs after game over.
        Assert.Equal(pos, game.climber.pos);
    }
}
