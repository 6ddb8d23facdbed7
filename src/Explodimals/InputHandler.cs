/*
 * Declares an empty class whose only member is a constructor that does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class InputHandler
    {
        public InputHandler()
        { }
    }
}
