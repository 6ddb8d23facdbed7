/*
 * Declares PhysicsObject, a GameObject subclass with only an empty constructor.
 */
using Microsoft.Xna.Framework;

namespace Explodimals
{
    class PhysicsObject : GameObject
    {
        public PhysicsObject()
        { 
        
        }
    }
}
