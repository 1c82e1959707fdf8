using System;
using Microsoft.Xna.Framework;


namespace Whistlers
{
    public class World
    {
        public const float NOISE_SCALE = 0.1f;
        public const float NOISE_EXP = 10f;
        public const float NOISE_RISE_RATE_BOTTOM = 5f;
        public const float NOISE_RISE_RATE_TOP = 18f;
        public const float NOISE_RISE_RATE_EXP = 2f;

        public const int PIXEL_SIZE = 4;
        public const int WORLD_SIZE = 4000;

        public static readonly Vector2 WIND_VELOCITY = new Vector2(-2000f, -600f);
        const float WIND_SCALE = 0.001f;
        const float WIND_OFFSET = 0.5f;
        const float WIND_MULTIPLIER_START = 0.05f;
        const float WIND_MULTIPLIER_END = 0.666f;
        const float WIND_MULTIPLIER_EXP = 1.5f;
        const float WIND_EXP = 2f;

        const int RIDGE_WIDTH = 20;
        const int PLATEAU_WIDTH = 20;
        const float MAX_RIDGE_HEIGHT = 35f;

        public static World instance;

        public float[] heights;
        Vector2 windCurrentOffset;
        public static Random rand = new Random();

        public World()
        {
            this.heights = new float[WORLD_SIZE];
            float startingPoint = (float)rand.NextDouble() * 1000f;
            float height = 0f;
            for(int i = 0; i < WORLD_SIZE; i++)
            {
                // The last 170 entries skip the climb and keep the final height, and ridge jumps
                // stay inside the array.
                if(i < (WORLD_SIZE - RIDGE_WIDTH - PLATEAU_WIDTH - 130))
                {
                    //Calculate the additional height
                    float t = i * 1f / WORLD_SIZE; //position in world % 0-1
                    float tt = (float)Math.Pow(t, 2); //t squared so it gets steeper more quickly
                    // At t = 0.5 the factor is 5 * 0.75 + 18 * 0.25 = 8.25.
                    float upwardsFactor = NOISE_RISE_RATE_BOTTOM * (1f - tt) + NOISE_RISE_RATE_TOP * tt; //interpolation between steepness

                    float noise = (Noise3.noise(i * NOISE_SCALE + startingPoint, 0) + 1f) / 2f;
                    // With exponent 10, 0.5 adds about 0.001 of a step and 0.9 about 0.35, so most
                    // steps are nearly flat.
                    height += (float)Math.Pow(noise, NOISE_EXP) * upwardsFactor;

                    //If we're a certain distance above the tile RIDGE_WIDTH tiles behind us
                    if(i > RIDGE_WIDTH && height - heights[i - RIDGE_WIDTH] > MAX_RIDGE_HEIGHT)
                    {
                        //Draw a uniform "ridge" of width RIDGE_WIDTH
                        for(int j = 0; j < RIDGE_WIDTH; j++)
                        {
                            // Copies the previous height for RIDGE_WIDTH entries; height is not
                            // reset, so the flat run ends in a step above MAX_RIDGE_HEIGHT.
                            heights[i] = heights[i - 1];
                            i++;
                        }
                    }
                }

                heights[i] = height;
            }
            instance = this;
        }

        public float getHeight(float x)
        {
            // Truncates x; below 0 gives 0, and past the end gives the last height.
            return x >= 0 && x < World.WORLD_SIZE ? heights[(int)x] : (x < 0 ? 0 : heights[heights.Length - 1]);
        }

        public float getIncline(float x)
        {
            return x >= 0 && x < World.WORLD_SIZE - 1 ? heights[(int)x + 1] - heights[(int)x] : 0;
        }

        public float getSmoothedIncline(float x, int smoothing)
        {
            int s = smoothing;
            // Takes the smaller of the forward and backward slopes over s entries, and returns 0
            // within s of either edge.
            return x >= s && x < World.WORLD_SIZE - s ? Math.Min((heights[(int)x + s] - heights[(int)x]) / s, (heights[(int)x] - heights[(int)x - s]) / s) : 0;
        }

        public void Update(float dt)
        {
            windCurrentOffset += WIND_VELOCITY * dt;
        }

        /// <summary>
        /// Method to return the wind at a given point on the screen.
        /// The serves two purposes: to control where windspeed is stronger/weaker, but also to ensure that the wind moves in the direction specified by WIND_VELOCITY.
        /// </summary>
        /// <returns>The wind at the specified point.</returns>
        /// <param name="x">The screen's distance from the left edge of the world.</param>
        /// <param name="y">The screen's distance from the top edge of the world.</param>
        public float GetWind(float x, float y)
        {
            //How far right we are in the level.
            float t = x / PIXEL_SIZE / heights.Length;
            // Subtracting the growing offset moves the noise pattern along WIND_VELOCITY.
            float output = Noise3.noise((x - windCurrentOffset.X) * WIND_SCALE, (y - windCurrentOffset.Y) * WIND_SCALE);
            // Strength scales from 0.05 at the left edge to 0.666 at the right edge.
            output = (output + WIND_OFFSET) * ((1f - t) * WIND_MULTIPLIER_START + t * WIND_MULTIPLIER_END);
            // Only positive values are squared, so negative wind keeps its sign.
            if(output > 0)
                output = (float)Math.Pow(output, WIND_EXP);
            return output;
        }

        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch sb)
        {
            for(int i = 0; i < heights.Length; i++)
            {
                // Each column is 2000 pixels tall, with its bottom edge at the scaled height.
                sb.Draw(Game1.instance.snowTexture, new Rectangle(i * PIXEL_SIZE, (int)heights[i] * PIXEL_SIZE - 2000, PIXEL_SIZE, 2000), Color.White);
            }
        }
    }
}
