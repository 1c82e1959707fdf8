/*
 * Declares a class holding no state, whose parameterless constructor performs no work.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Whistlers
{
    public class Renderer
    {
        public Renderer()
        {
            
        }
    }
}
