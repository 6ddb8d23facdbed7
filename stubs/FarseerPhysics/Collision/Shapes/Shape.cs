// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): the collision shape of a body's single fixture.

using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public enum ShapeType
    {
        Circle,
        Polygon,
        Loop
    }

    public sealed class Shape
    {
        private readonly ShapeType shapeType;

        // Circle radius (metres).
        internal float Radius;

        // Polygon: the convex pieces (body-local).
        internal List<Vector2[]> Pieces;

        // Polygon: its outline edges; loop: its edges (body-local, EdgeStart[i] to EdgeEnd[i]).
        internal Vector2[] EdgeStart;
        internal Vector2[] EdgeEnd;

        // Area in square metres (0 for a loop).
        internal float Area;

        internal Shape(ShapeType type)
        {
            shapeType = type;
        }

        public ShapeType ShapeType
        {
            get { return shapeType; }
        }
    }
}
