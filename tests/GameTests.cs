using System;
using System.Collections.Generic;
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
}
