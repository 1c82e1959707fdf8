/*
 * Hosts the game loop. It sets up a fullscreen 1280x720 window, loads textures and sounds, and
 * exposes itself through the static instance so Climber can read keys and play sounds. Each Update
 * polls the keyboard and advances the world and, until game over, the climber. It then moves a
 * dead-zone camera and sets the wind volume from the wind at the climber. Draw layers a fixed sky,
 * three parallax bands, and a Y-flipped world pass with terrain, the goal figure, the climber, a
 * flag and wind particles. Three seconds after victory the game exits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Whistlers {
    public class Game1 : Microsoft.Xna.Framework.Game {

        public const int SCREEN_WIDTH = 1280;
        public const int SCREEN_HEIGHT = 720;

        private const bool FULL_SCREEN = true;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Set in the constructor, so the last Game1 constructed is the one Climber reads keyboard
        /// state, textures and sounds from.
        /// </summary>
        public static Game1 instance;

        public Texture2D testTexture;
        public Texture2D snowTexture;
        public Texture2D layer1Texture;
        public Texture2D layer2Texture;
        public Texture2D skyTexture;
        public Texture2D cloudsTexture;
        public Texture2D mariaTexture;
        public Texture2D ericTexture;
        public Texture2D ericMariaTexture;
        public Texture2D flagTexture;

        public SoundEffect jumpSound;
        public SoundEffect slipSound;
        public SoundEffect tripSound;
        public SoundEffect stepSound;
        public SoundEffect windSound;
        public SoundEffect victorySound;

        /// <summary>
        /// Screen-pixel offset added to the climber's scaled position to give the camera focus. The
        /// dead zone lets the climber drift 50 pixels either way before the camera follows.
        /// </summary>
        public static readonly Vector2 CAMERA_OFFSET = new Vector2(250, 150);
        public static readonly Vector2 CAMERA_DEADZONE = new Vector2(50, 50);      

        public Climber climber;
        public World world;

        /// <summary>
        /// Screen-pixel position that the world pass in Draw puts at the centre of the screen.
        /// </summary>
        public Vector2 cameraPos;

        /// <summary>
        /// Set by Climber at the goal. It stops climber updates, silences the wind, swaps the goal
        /// sprite and starts the 3 s exit countdown.
        /// </summary>
        public bool gameOver = false;
        public float timeSinceGameOver = 0;
        private float timeSinceFlagStart = 0;
        private float timeSinceEricStart = 0;

        private SoundEffectInstance windSoundInstance;

        /// <summary>
        /// lastKeyboardState holds the previous frame's state, copied just before polling.
        /// </summary>
        public KeyboardState lastKeyboardState;
        public KeyboardState keyboardState;

        public Game1() {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            instance = this;
        }

        /// <summary>
        /// Climber only stores its position when constructed and first uses World.instance in
        /// Update, so creating it here before the World exists works.
        /// </summary>
        protected override void Initialize() {
            graphics.PreferredBackBufferWidth = SCREEN_WIDTH;
            graphics.PreferredBackBufferHeight = SCREEN_HEIGHT;
            graphics.IsFullScreen = FULL_SCREEN;
            graphics.ApplyChanges();

            NewGame();

            Noise3.init();
            world = new World();

            base.Initialize();
        }

        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            testTexture = Content.Load<Texture2D>("test");
            layer1Texture = Content.Load<Texture2D>("layer1");
            layer2Texture = Content.Load<Texture2D>("layer2");
            skyTexture = Content.Load<Texture2D>("sky");
            snowTexture = Content.Load<Texture2D>("snow");
            cloudsTexture = Content.Load<Texture2D>("clouds");
            mariaTexture = Content.Load<Texture2D>("maria");
            ericTexture = Content.Load<Texture2D>("eric");
            ericMariaTexture = Content.Load<Texture2D>("ericmaria");
            flagTexture = Content.Load<Texture2D>("flag");

            jumpSound = Content.Load<SoundEffect>("jump");
            slipSound = Content.Load<SoundEffect>("slip");
            stepSound = Content.Load<SoundEffect>("step");
            tripSound = Content.Load<SoundEffect>("trip");
            victorySound = Content.Load<SoundEffect>("victory");

            windSound = Content.Load<SoundEffect>("wind");
            // A looped instance rather than the SoundEffect itself, so Update can change its
            // volume every frame.
            windSoundInstance = windSound.CreateInstance();
            windSoundInstance.Volume = 0.65f;
            windSoundInstance.IsLooped = true;
            windSoundInstance.Play();
        }

        protected override void UnloadContent() {
        }

        protected override void Update(GameTime gameTime) {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();

            lastKeyboardState = keyboardState;
            keyboardState = Keyboard.GetState();

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // World.Update runs every frame, game over or not.
            world.Update(dt);

            if (!gameOver) {
                climber.Update(dt);
            }
            // Clamps the current camera into the box focus ± CAMERA_DEADZONE. A climber at (100,
            // 50) gives focus (650, 350), so the target lies within 600–700 by 300–400.
            Vector2 cameraTarget = Vector2.Min(cameraPos, climber.pos * Climber.PIXEL_SIZE + CAMERA_OFFSET + CAMERA_DEADZONE);
            cameraTarget = Vector2.Max(cameraTarget, climber.pos * Climber.PIXEL_SIZE + CAMERA_OFFSET - CAMERA_DEADZONE);
            // Y eases 20% of the way to the target each frame, while X follows at once.
            cameraPos.Y = cameraTarget.Y * 0.2f + cameraPos.Y * 0.8f;
            cameraPos.X = cameraTarget.X;
            // Keeps half a screen of margin so the view never passes either end of the terrain: X
            // stays between 640 and heights.Length*4 - 640.
            cameraPos.X = Math.Min(Math.Max(SCREEN_WIDTH / 2, cameraPos.X), world.heights.Length * Climber.PIXEL_SIZE - SCREEN_WIDTH / 2);

            if (gameOver) {
                timeSinceGameOver += dt;
                if (timeSinceGameOver > 3) {
                    Exit();
                }
            }


            if (!gameOver) {
                // Volume is 0.1 plus 16 times the wind clamped to [0, 0.9], so it ranges from 0.1
                // to 1.0; a wind of 0.03 gives 0.58.
                windSoundInstance.Volume = 0.1f + Math.Max(0, Math.Min(0.9f, 16 * world.GetWind(climber.pos.X, climber.pos.Y + Climber.SPRITE_HEIGHT)));
            } else {
                windSoundInstance.Volume = 0;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Each Begin/End pass has its own transform and draws in order, so later passes cover
        /// earlier ones.
        /// </summary>
        protected override void Draw(GameTime gameTime) {
            int width, height;
            float t;

            // The opaque sky fills the screen and ignores the camera.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp);
            spriteBatch.Draw(skyTexture, new Rectangle(0, 0, SCREEN_WIDTH, SCREEN_HEIGHT), Color.White);
            spriteBatch.End();

            // Clouds scroll at 1/16 of the camera, layer2 at 1/8 and layer1 at 1/4. Camera Y is
            // added rather than subtracted because screen Y grows downward while camera Y grows
            // upward.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullNone, null, Matrix.CreateTranslation(-cameraPos.X / (4 * Climber.PIXEL_SIZE), cameraPos.Y / (4 * Climber.PIXEL_SIZE), 0));
            for (int i = 0; i < 5; i++) {
                // Five double-size copies are tiled side by side; alpha 128 draws the clouds half
                // transparent.
                spriteBatch.Draw(cloudsTexture, new Rectangle(cloudsTexture.Width * 2 * i, -90, cloudsTexture.Width * 2, layer2Texture.Height * 2), new Color(255, 255, 255, 128));
            }
            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullNone, null, Matrix.CreateTranslation(-cameraPos.X / (2 * Climber.PIXEL_SIZE), cameraPos.Y / (2 * Climber.PIXEL_SIZE), 0));
            for (int i = 0; i < 5; i++) {
            spriteBatch.Draw(layer2Texture, new Rectangle(layer2Texture.Width * 2 * i, -90, layer2Texture.Width * 2, layer2Texture.Height * 2), Color.White);
            }
            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullNone, null, Matrix.CreateTranslation(-cameraPos.X / (Climber.PIXEL_SIZE), cameraPos.Y / (Climber.PIXEL_SIZE), 0));
            for (int i = 0; i < 5; i++) {
                spriteBatch.Draw(layer1Texture, new Rectangle(layer1Texture.Width * 2 * i, -Climber.PIXEL_SIZE * 25, layer1Texture.Width * 2, layer2Texture.Height * 2), Color.White);
            }
            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullNone, null, 
                Matrix.CreateTranslation((int)-cameraPos.X / Climber.PIXEL_SIZE * Climber.PIXEL_SIZE, -cameraPos.Y, 0) * Matrix.CreateScale(1, -1, 1) * Matrix.CreateTranslation(SCREEN_WIDTH / 2, SCREEN_HEIGHT / 2, 0));
            world.Draw(spriteBatch);

            // The goal figure and flag timers advance by frame time inside Draw.
            t = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if(!gameOver) {
                timeSinceEricStart += t;
                int ericFrame = 0;
                float ericAnimTime = 0.3f;
                Vector2 ericPos = Vector2.Zero;
                // Stands at the same x that triggers victory in Climber.Update.
                ericPos.X = world.heights.Length-110;
                ericPos.Y = world.getHeight(ericPos.X);
                // Two frames of 0.3 s each, wrapping every 0.6 s.
                if (timeSinceEricStart > ericAnimTime * 2) {
                    timeSinceEricStart -= ericAnimTime * 2;
                } else if (timeSinceEricStart > ericAnimTime) {
                    ericFrame = 1;
                }
                width = 22; height = 22;
                spriteBatch.Draw(ericTexture, 
                    new Rectangle((int)ericPos.X * Climber.PIXEL_SIZE + 2 - width * Climber.PIXEL_SIZE / 2, (int)ericPos.Y * Climber.PIXEL_SIZE + height * Climber.PIXEL_SIZE, width * Climber.PIXEL_SIZE, -height * Climber.PIXEL_SIZE), 
                    new Rectangle(ericFrame * width, 0, width, height), 
                    Color.White);

                // The climber is drawn only before game over. Afterwards only ericMariaTexture is
                // drawn at that spot, whole, with no source rectangle.
                climber.Draw(spriteBatch);
            } else {
                width = 25;
                height = 40;
                Vector2 ericPos = Vector2.Zero;
                ericPos.X = world.heights.Length - 110;
                ericPos.Y = world.getHeight(ericPos.X);
                spriteBatch.Draw(ericMariaTexture, 
                    new Rectangle((int)ericPos.X * Climber.PIXEL_SIZE + 2 - width * Climber.PIXEL_SIZE / 2, (int)ericPos.Y * Climber.PIXEL_SIZE + height*Climber.PIXEL_SIZE, width * Climber.PIXEL_SIZE, -height * Climber.PIXEL_SIZE),
                    Color.White);
            }

            timeSinceFlagStart += t;
            int flagFrame = 0;
            float flagAnimTime = 0.2f;
            Vector2 flagPos = Vector2.Zero;
            // The flag sits 30 units past the goal and animates at 0.2 s per frame whatever the
            // game state.
            flagPos.X = world.heights.Length - 80;
            flagPos.Y = world.getHeight(flagPos.X);
            if(timeSinceFlagStart > flagAnimTime*2) {
                timeSinceFlagStart -= flagAnimTime*2;
            } else if(timeSinceFlagStart > flagAnimTime) {
                flagFrame = 1;
            }
            width = 10; height = 30;
            spriteBatch.Draw(flagTexture, new Rectangle((int)flagPos.X * Climber.PIXEL_SIZE + 2 - width * Climber.PIXEL_SIZE / 2, (int)flagPos.Y * Climber.PIXEL_SIZE + height * Climber.PIXEL_SIZE, width * Climber.PIXEL_SIZE, -height * Climber.PIXEL_SIZE), new Rectangle(flagFrame * width, 0, width, height), Color.White);
            
            // Each frame tries 2000 random points across the visible area around cameraPos. Each
            // is kept with probability equal to the local wind, at least 0.02, so about 40 appear
            // even in calm air.
            for (int i = 0; i < 2000; i++) {
                Vector2 p = Vector2.Zero;
                p.X = ((float)World.rand.NextDouble()*2-1) * SCREEN_WIDTH / 2 + cameraPos.X;
                p.Y = ((float)World.rand.NextDouble() * 2 - 1) * SCREEN_HEIGHT / 2 + cameraPos.Y;

                float wind = world.GetWind(p.X, p.Y);
                wind = Math.Max(wind, 0.02f);

                if (World.rand.NextDouble() < wind) {
                    // Dividing, truncating and multiplying back snaps each particle to the
                    // PIXEL_SIZE grid, drawn as a one-unit square.
                    p /= Climber.PIXEL_SIZE;
                    spriteBatch.Draw(testTexture, new Rectangle((int)p.X * Climber.PIXEL_SIZE, (int)p.Y * Climber.PIXEL_SIZE, Climber.PIXEL_SIZE, Climber.PIXEL_SIZE), Color.White);
                }
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Places a fresh climber at x = 40; its default OnGround state snaps it onto the terrain
        /// on its first Update.
        /// </summary>
        public void NewGame() {
            climber = new Climber(new Vector2(40, 0));
        }
    }
}
