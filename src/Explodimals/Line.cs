/*
 * Defines the common base for polygon outline edges, straight or curved. Each edge has start and
 * end points, a length, and abstract operations for intersection, trimming, drawing and angles,
 * plus one shared check for whether a segment between two points is blocked by another edge.
 */
using System;
using Microsoft.Xna.Framework; // contains vectors
using Microsoft.Xna.Framework.Graphics; // contains texture2d

namespace Explodimals
{
    abstract class Line
    {
        public Vector2 start, end;

        public float length;

        public abstract Line copy();

        public abstract void findLength();

        public abstract Vector2 mid();

        public abstract Vector2 normal();

        public abstract bool intersects(Line l2);
        public abstract Vector2[] intersectCircle(Vector2 cent, float rads);
        public abstract float intersectPoint(Line l2);

        public abstract Vector2 Distance(Vector2 v);

        public abstract string ToString();

        public abstract int passThrough(StraightLine l2);

        public abstract bool DrawGrass(SpriteBatch sb, Texture2D t, Vector2 offset, float size, Polygon[] polys);

        public abstract float AngleWith(Line l);

        public abstract void Draw(Render3D r, Texture2D tex, Color c, bool scroll);
        public abstract void Draw(Render3D r, Texture2D tex, Color c, bool scroll, int t, bool dotted);

        /// <summary>
        /// The polygon-splitting code uses these trimming operations to cut an edge at crossing
        /// points.
        /// </summary>
        public abstract Line StopAt(Vector2 v);

        public abstract Line StartAt(Vector2 v);

        public abstract Line StartStopAt(Vector2 st, Vector2 stop);

        public abstract double AngleStart();

        public abstract double AngleEnd();

        /// <summary>
        /// Returns true as soon as any line in lines, other than this one by Equals, intersects the
        /// straight segment from pos1 to pos2; an empty array, or one holding only this line, gives
        /// false.
        /// </summary>
        public bool collisionBlocked(Vector2 pos1, Vector2 pos2, Line[] lines)
        {
            // so we want to make sure theres no line "in the way"
            bool blocked = false;
            StraightLine dash = new StraightLine(pos1, pos2);

            foreach (Line l in lines)
            {
                if(!l.Equals(this))
                {
                   if (l.intersects(dash))
                   {
                       blocked = true;
                       break;
                   }
                }
            }

            return blocked;
        }

    }
}
