/*
 * Generates two-dimensional simplex noise: init fills a permutation table from World.rand, and
 * noise reads that table to pick a gradient for each of the three corners of the triangle holding
 * the point. The results are summed and scaled. init must run before noise, because perm stays
 * null until then. Calling init again reshuffles the table and changes every later value.
 */
using System;

namespace Whistlers
{
    /// <summary>
    /// Simplex noise in two dimensions, from -1 to 1.
    /// </summary>
    public static class Noise3
    {
        static readonly float F2 = 0.5f * ((float)Math.Sqrt(3) - 1f);
        static readonly float G2 = (3f - (float)Math.Sqrt(3)) / 6f;
        static readonly int[,] GRADIENTS = { { 1, 1 }, { -1, 1 }, { 1, -1 }, { -1, -1 }, { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
        const float SCALE = 70f;

        static int[] perm;

        public static void init()
        {
            // Twice 256 entries, so the nested lookup in noise, at most 255 + 255 = 510, stays in
            // range without a second wrap.
            perm = new int[512];
            for(int i = 0; i < 256; i++)
            {
                perm[i] = i;
            }
            //Shuffle the table, then repeat it so that perm[i + perm[j]] never runs out
            for(int i = 255; i > 0; i--)
            {
                // j is drawn from 0 to i inclusive, so an entry may swap with itself.
                int j = World.rand.Next(i + 1);
                int swap = perm[i];
                perm[i] = perm[j];
                perm[j] = swap;
            }
            for(int i = 0; i < 256; i++)
            {
                perm[i + 256] = perm[i];
            }
        }

        public static float noise(float x, float y)
        {
            //Skew into the grid of triangles and find the triangle we're in
            float s = (x + y) * F2;
            // Floor rather than a plain cast, so negative coordinates round down: -0.5 gives -1,
            // not 0.
            int i = (int)Math.Floor(x + s);
            int j = (int)Math.Floor(y + s);
            float t = (i + j) * G2;
            float x0 = x - (i - t);
            float y0 = y - (j - t);
            // Ties go y first. At x = y = 0, every offset is 0, so corner 0 adds a zero dot
            // product and the result is 0.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            //Add up the three corners' gradients
            float output = 0;
            for(int k = 0; k < 3; k++)
            {
                int ci = k == 0 ? 0 : (k == 1 ? i1 : 1);
                int cj = k == 0 ? 0 : (k == 1 ? j1 : 1);
                float cx = x0 - ci + k * G2;
                float cy = y0 - cj + k * G2;
                // A corner whose squared distance is 0.5 or more adds nothing.
                float falloff = 0.5f - cx * cx - cy * cy;
                if(falloff > 0)
                {
                    // & 255 also wraps negative cells (-1 becomes 255). & 7 picks one of the eight
                    // gradients.
                    int g = perm[((i + ci) & 255) + perm[(j + cj) & 255]] & 7;
                    output += falloff * falloff * falloff * falloff * (GRADIENTS[g, 0] * cx + GRADIENTS[g, 1] * cy);
                }
            }
            return SCALE * output;
        }
    }
}
