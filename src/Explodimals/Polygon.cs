/*
 * Models a closed outline made of straight lines and arcs, and turns it into textures, a physics
 * body and smaller pieces. Every constructor first builds the ring of lines and then computes a
 * rounded bounding box with one of the GetBounds overloads. Some overloads also build a padded
 * alpha mask through CreateTex and GetMask, and some constructors reverse the winding when
 * InsideOut finds the first edge facing inward. An explosion takes two passes through ModifyTex:
 * the first call only stores the rectangle, and a later ClassUpdate call burns the area and cuts
 * holes into the alpha, grass and burn layers. ClassDraw rebuilds finishedTex on demand by tiling
 * the material textures through the alpha mask, and ClassUpdate disposes it while the polygon is
 * off screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Common.PolygonManipulation;
using FarseerPhysics.Factories;

namespace Explodimals
{
    /// <summary>
    /// Derives from GameObject and overrides its update, draw, body, on-screen and texture setup
    /// hooks. Fields used here but not declared here, such as pos, material, width, size, body,
    /// onScreen, remove, drawn and tex, come from outside this file.
    /// </summary>
    class Polygon : GameObject
    {
        #region fields

        /// <summary>
        /// Ordered ring of edges. After CheckLinesConnect, each edge's end is meant to meet the
        /// next edge's start, and the last edge wraps round to the first.
        /// </summary>
        public Line[] lines;
        public GraphicsDevice gd;
        /// <summary>
        /// Bounding box of the outline. GetBounds truncates left and top and rounds right and
        /// bottom, so all four hold whole numbers.
        /// </summary>
        public float left, right, top, bottom;
        /// <summary>
        /// Texture rectangle: the box widened by grassSize on the left, right and top but not the
        /// bottom. This leaves room above upward-facing edges, where AddGrass draws.
        /// </summary>
        public float tLeft, tRight, tTop, tBottom;
        public bool changed;
        /// <summary>
        /// A negative value means the polygon owns and draws its own textures. IsOnScreen then
        /// tests the texture box, and ClassDraw only draws in that case. The int-taking constructor
        /// stores its j here instead.
        /// </summary>
        public int sharesTex;
        /// <summary>
        /// Explosion stage counter. ModifyTex moves it from 0 to 1 and back to 0. ModifyMask and
        /// OLDModifyMask step it through the values 1 to 4 to spread one edit over several calls.
        /// </summary>
        public int needsFinishing;
        /// <summary>
        /// Rectangle recorded by the first ModifyTex call, and passed back in by ClassUpdate when
        /// the pending explosion is finished.
        /// </summary>
        public Rectangle ExploRect;
        /// <summary>
        /// Byte copy of a texture that ModifyMask reads alpha values back from. It must be at least
        /// as long as the array being edited.
        /// </summary>
        byte[] oldTex;
        public float grassSize;
        /// <summary>
        /// Rotation applied to the burn sprite when AddBurn stamps it.
        /// </summary>
        public float texRot;
        public AlteredPoly alteredPoly;
        /// <summary>
        /// Origin for the tiling phase in DrawTex; it stays at zero here.
        /// </summary>
        Vector2 texAnchor = new Vector2(0, 0);
        /// <summary>
        /// alphaTex is the opaque-white-inside mask, grassTex the grass layer, burnTex the scorch
        /// layer, and finishedTex the masked material image drawn by ClassDraw.
        /// </summary>
        public Texture2D alphaTex, grassTex, burnTex, finishedTex;
        Texture2D bTex;
        public bool hasGrass;
        /// <summary>
        /// Number of updates since the last burn. ClassUpdate counts it up and AddBurn resets it.
        /// </summary>
        int burnAge;
        public int splitIndex = -1;

        #endregion

        #region constructors

        /// <summary>
        /// The makeTex flag decides whether GetBounds builds the alpha mask right away. An outline
        /// with fewer than two lines after cleanup, or two crossing lines, is flagged remove. In
        /// that case gd, the bounds and the winding check are skipped.
        /// </summary>
        public Polygon(Line[] l, GraphicsDevice g, Material m, bool makeTex)
        {
            Initialise(m);
            grassSize = 20;
            lines = CheckLinesConnect(l);

            bool c = lines.Length > 1;

            if (lines.Length == 2 && lines[0].intersects(lines[1]))          // two intersecting lines will nearly some times count as a polygon, so this should avoid that
            {
                c = false;
            }

            if (c)
            {
                gd = g;
                // A rectangle with width -1 sends GetBounds down its full recompute branch. For
                // the int overload, a positive width would call ModifyTex instead.
                Rectangle r = new Rectangle(-1, -1, -1, -1);
                GetBounds(r, makeTex);
                material = m;
                sharesTex = -1;
                // InsideOut calls Contains, which reads right, so GetBounds has to run first.
                // Reverse only reorders the same points, so the bounds stay valid.
                if (InsideOut())
                {
                    Reverse();
                }
            }
            else
            {
                remove = true;
            }
        }

        /// <summary>
        /// Same checks as the constructor above, but uses the GetBounds overload that always sets
        /// the texture bounds and builds a mask when size is under 4096.
        /// </summary>
        public Polygon(Line[] l, GraphicsDevice g, Material m)
        {
            Initialise(m);
            grassSize = 20;
            lines = CheckLinesConnect(l);

            bool c = lines.Length > 1;

            if (lines.Length == 2 && lines[0].intersects(lines[1]))          // two intersecting lines will nearly some times count as a polygon, so this should avoid that
            {
                c = false;
            }

            if (c)
            {
                gd = g;
                Rectangle r = new Rectangle(-1, -1, -1, -1);
                GetBounds(r);
                material = m;
                sharesTex = -1;
                if (InsideOut())
                {
                    Reverse();
                }
            }
            else
            {
                remove = true;
            }
        }

        /// <summary>
        /// Skips the removal and winding checks. It passes j to GetBounds, which stores it in
        /// sharesTex, leaves drawn false and creates no texture.
        /// </summary>
        public Polygon(Line[] l, GraphicsDevice g, Material m, int j)
        {
            grassSize = 20;
            Initialise(m);
            lines = CheckLinesConnect(l);
            gd = g;
            Rectangle r = new Rectangle(-1, -1, -1, -1);
            GetBounds(r, j);
            drawn = false;
            material = m;
        }

        /// <summary>
        /// Reads the layout written by ToString. The first ';' field is a material index, with
        /// negatives clamped to 0. Each later field is a comma list: four numbers make a straight
        /// line (start, end), and anything else is read as an arc with start, end, centre and a
        /// bool. Example: "2;0,0,10,0;10,0,10,10" gives material 2 and two straight lines. Neither
        /// CheckLinesConnect nor the winding check runs here.
        /// </summary>
        public Polygon(string s, GraphicsDevice g)
        {
            grassSize = 20;
            sharesTex = -1;
            string[] separateLines;
            int tag;

            char[] charSeparators = new char[] { ';' };
            separateLines = s.Split(charSeparators);
            tag = int.Parse(separateLines[0]);
            if (tag < 0)
            {
                tag = 0;
            }
            Initialise(ObjectHandler.materials[tag]);
            gd = g;
            lines = new Line[separateLines.Length - 1];

            for (int j = 1; j < separateLines.Length; j++)
            {
                string[] numbers;

                string o = separateLines[j];
                charSeparators = new char[] { ',' };
                numbers = o.Split(charSeparators);

                if (numbers.Length == 4)
                {
                    Vector2 v1, v2;
                    v1 = Vector2.Zero;
                    v2 = Vector2.Zero;

                    // The invariant culture makes '.' the decimal separator whatever the machine's
                    // locale is, so saved text parses the same everywhere.
                    v1.X = float.Parse(numbers[0], CultureInfo.InvariantCulture);
                    v1.Y = float.Parse(numbers[1], CultureInfo.InvariantCulture);
                    v2.X = float.Parse(numbers[2], CultureInfo.InvariantCulture);
                    v2.Y = float.Parse(numbers[3], CultureInfo.InvariantCulture);

                    lines[j - 1] = new StraightLine(v1, v2);
                }
                else
                {
                    // An arc entry must have at least seven fields. The seventh is parsed with
                    // bool.Parse, so it has to read True or False.
                    Vector2 v1, v2, centre;
                    v1 = Vector2.Zero;
                    v2 = Vector2.Zero;
                    centre = Vector2.Zero;
                    bool inny;

                    v1.X = float.Parse(numbers[0], CultureInfo.InvariantCulture);
                    v1.Y = float.Parse(numbers[1], CultureInfo.InvariantCulture);
                    v2.X = float.Parse(numbers[2], CultureInfo.InvariantCulture);
                    v2.Y = float.Parse(numbers[3], CultureInfo.InvariantCulture);
                    centre.X = float.Parse(numbers[4], CultureInfo.InvariantCulture);
                    centre.Y = float.Parse(numbers[5], CultureInfo.InvariantCulture);
                    inny = bool.Parse(numbers[6]);

                    lines[j - 1] = new Arc(v1, v2, centre, inny);
                }
            }
            Rectangle r = new Rectangle(-1, -1, -1, -1);

            // makeTex is false, so the box, width, size and pos are set but the texture bounds and
            // alphaTex are left untouched.
            GetBounds(r, false);
        }

        #endregion

        #region methods

        // Convert any Arc line elements into straight lines to make various calculations easier.
        public Line[] RemoveArcs(Line[] l)
        {
            // Each pass replaces only the first arc it finds and then restarts the scan, because
            // the array has been rebuilt. The loop ends on the first pass that finds no arc.
            bool hasArcs = true;
            while (hasArcs)
            {
                hasArcs = false;
                for (int i = 0; i < l.Length; i++)
                {
                    if (l[i].GetType().Name == "Arc")
                    {
                        hasArcs = true;
                        // The number of segments grows with the square root of the arc length. For
                        // length 1600: sqrt is 40, divided by 8 is 5, plus 0.5 truncates to 5
                        // segments. Arcs shorter than 16 give 0, which is raised to 1.
                        int sections = (int)(Math.Sqrt(l[i].length) / 8 + 0.5);
                        if (sections < 1)
                        {
                            sections = 1;
                        }
                        Line[] lin = ((Arc)l[i]).toLines(sections);
                        // The new array holds the lines before the arc, the arc's segments, then
                        // the lines after it, so it is lin.Length - 1 entries longer. The caller's
                        // array is never written to.
                        Line[] newLines = new Line[l.Length + lin.Length - 1];
                        for (int j = 0; j < i; j++)
                        {
                            newLines[j] = l[j];
                        }
                        for (int j = 0; j < lin.Length; j++)
                        {
                            newLines[i + j] = lin[j];
                        }
                        for (int j = i + 1; j < l.Length; j++)
                        {
                            newLines[j + lin.Length - 1] = l[j];
                        }
                        l = newLines;
                        break;
                    }
                }
            }

            return l;
        }

        /// <summary>
        /// Builds a polygon from the given lines without a texture, then copies this polygon's
        /// texture bounds, pos and texture references. The textures are shared objects, not copies,
        /// so disposing a layer in one polygon also affects the other.
        /// </summary>
        public Polygon CopyPoly(Line[] lines)
        {
            Polygon p = new Polygon(lines, gd, material, false);
            p.sharesTex = sharesTex;
            p.tRight = tRight;
            p.tLeft = tLeft;
            p.tTop = tTop;
            p.tBottom = tBottom;
            p.pos = pos;
            p.tex = tex;
            p.alphaTex = alphaTex;
            p.grassTex = grassTex;
            p.burnTex = burnTex;
            p.hasGrass = hasGrass;

            return p;
        }

        /// <summary>
        /// Copies each line with copy() and builds through the three-argument constructor. The
        /// result gets its own bounds and, when its size is under 4096, a freshly made mask instead
        /// of this polygon's textures.
        /// </summary>
        public Polygon Copy(bool noTex)
        {
            Line[] l = new Line[lines.Length];
            for (int i = 0; i < l.Length; i++)
            {
                l[i] = lines[i].copy();
            }
            Polygon p = new Polygon(l, gd, material);
            return p;
        }

        /// <summary>
        /// Deep-copies the lines but shares the alpha and grass textures and the texture bounds.
        /// The burn layer is not carried over.
        /// </summary>
        public Polygon Copy()
        {
            Line[] l = new Line[lines.Length];
            for (int i = 0; i < l.Length; i++)
            {
                l[i] = lines[i].copy();
            }
            Polygon p = new Polygon(l, gd, material, false);
            p.sharesTex = sharesTex;
            p.tRight = tRight;
            p.tLeft = tLeft;
            p.tTop = tTop;
            p.tBottom = tBottom;
            p.pos = pos;
            p.alphaTex = alphaTex;
            p.grassTex = grassTex;
            p.hasGrass = hasGrass;

            return p;
        }

        /// <summary>
        /// Cuts the outline along the vertical line at FindVerticalSplitPoint and returns the two
        /// halves. If no usable column is found, it returns a one-element array holding this
        /// polygon.
        /// </summary>
        public Polygon[] SplitVertically()
        {
            float vSplit = FindVerticalSplitPoint();
            if (vSplit < 0)
            {
                return new Polygon[] { this };
            }
            Line splitLine = new StraightLine(new Vector2(vSplit, top - 1), new Vector2(vSplit, bottom + 1));
            Vector2 start = splitLine.start;
            Vector2 end = splitLine.end;
            int startIndex = -1;
            int endIndex = -1;

            // The first crossing edge becomes the cut's start. Any later crossing overwrites the
            // end, so startIndex is always below endIndex when both are found.
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].GetType().Name == "StraightLine")
                {
                    if (splitLine.intersects(lines[i]))
                    {
                        // The crossing fraction is scaled by the length of the split line and
                        // offset by its top. Example: top 0 and bottom 100 give a line from -1 to
                        // 101, length 102, so a fraction of 0.5 maps to y 50.
                        float w = lines[i].intersectPoint(splitLine);
                        w *= splitLine.length;
                        w += top - 1;
                        if (startIndex < 0)
                        {
                            start.Y = w;
                            startIndex = i;
                        }
                        else
                        {
                            end.Y = w;
                            endIndex = i;
                        }
                    }
                }
                else
                {
                    if (((Arc)lines[i]).intersectsOnce(splitLine) == 1)
                    {
                        float yVal = ((Arc)lines[i]).GetThePointWhereAVerticalLineIntersectsThisArc(splitLine.start.X).Y;
                        if (startIndex < 0)
                        {
                            start.Y = yVal;
                            startIndex = i;
                        }
                        else
                        {
                            end.Y = yVal;
                            endIndex = i;
                        }
                    }
                }
            }

            Polygon[] p = new Polygon[2];

            // The first piece is: lines before startIndex, the start edge trimmed at the cut, the
            // new cut edge, the end edge from the cut onwards, then the lines after endIndex. For
            // a 4-line box with startIndex 0 and endIndex 2, that is 4 - 2 + 2 = 4 lines.
            int number = lines.Length - (endIndex - startIndex) + 2;
            Line[] allLines = new Line[number];

            for (int i = 0; i < startIndex; i++)
            {
                allLines[i] = lines[i];
            }
            allLines[startIndex] = lines[startIndex].StopAt(start);
            allLines[startIndex + 1] = new StraightLine(start, end);

            allLines[startIndex + 2] = lines[endIndex].StartAt(end);
            int j = endIndex + 1;
            for (int i = startIndex + 3; i < number; i++)
            {
                allLines[i] = lines[j];
                j++;
                if (j == lines.Length)
                {
                    j = 0;
                }
            }
            p[0] = new Polygon(allLines, gd, material, false);

            // The second piece has endIndex - startIndex + 2 lines. It runs along the cut the
            // other way, from end to start, and keeps the lines between the two crossed edges. For
            // the same box that is edge 2 up to the cut, the cut, edge 0 from the cut, and edge 1.
            number = lines.Length + 4 - number;
            Line[] allOtherLines = new Line[number];

            allOtherLines[0] = lines[endIndex].StopAt(end);
            allOtherLines[1] = new StraightLine(end, start);

            allOtherLines[2] = lines[startIndex].StartAt(start);
            j = 3;
            for (int i = startIndex + 1; i < endIndex; i++)
            {
                allOtherLines[j] = lines[i];
                j++;
            }
            // Both pieces go through the makeTex = false constructor. They are reconnected,
            // bounded and rewound if needed, but get no texture.
            p[1] = new Polygon(allOtherLines, gd, material, false);

            return p;
        }

        /// <summary>
        /// Tries columns from the middle outwards. i runs from floor(width/2) down to just above
        /// width/4, testing left + i and then right - i each time. Example: width 100 tries offsets
        /// 50 down to 26. It returns the first column that crosses the outline exactly twice with
        /// no vertical edge lying on it, or -1 when none qualifies.
        /// </summary>
        public float FindVerticalSplitPoint()
        {
            float width = right - left;
            float start = width / 2;
            for (int i = (int)start; i > width / 4; i--)
            {
                Vector2 start1 = new Vector2(left + i, top - 1);
                Vector2 end1 = new Vector2(left + i, bottom + 1);

                Vector2 start2 = new Vector2(right - i, top - 1);
                Vector2 end2 = new Vector2(right - i, bottom + 1);

                Line splitLine1 = new StraightLine(start1, end1);
                int hits = 0;
                bool blockedLeft = false;
                foreach (Line s in lines)
                {
                    if (s.GetType().Name == "StraightLine")
                    {
                        if (s.start.X == s.end.X && s.end.X == splitLine1.start.X)           // there is already a vertical line there so it won't work
                        {
                            blockedLeft = true;
                        }
                    }
                }
                if (!blockedLeft)
                {
                    foreach (Line s in lines)
                    {
                        if (s.GetType().Name == "StraightLine")
                        {
                            if (splitLine1.intersects(s))
                            {
                                // A straight edge counts only if the crossing fraction lies
                                // strictly between 0 and 1. Touching at an endpoint resets the
                                // count and drops this column.
                                if (splitLine1.intersectPoint(s) > 0 && splitLine1.intersectPoint(s) < 1)
                                {
                                    hits++;
                                }
                                else
                                {
                                    hits = 0;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // An arc counts when intersectsOnce reports exactly one crossing. Any
                            // other positive result drops the column.
                            if (((Arc)s).intersectsOnce(splitLine1) > 0)
                            {
                                if (((Arc)s).intersectsOnce(splitLine1) == 1)
                                {
                                    hits++;
                                }
                                else
                                {
                                    hits = 0;
                                    break;
                                }
                            }
                        }
                    }
                    if (hits == 2)
                    {
                        return start1.X;
                    }
                }

                Line splitLine2 = new StraightLine(start2, end2);
                hits = 0;
                bool blockedRight = false;
                foreach (Line s in lines)
                {
                    if (s.GetType().Name == "StraightLine")
                    {
                        if (s.start.X == s.end.X && s.end.X == splitLine2.start.X)           // there is already a vertical line there so it won't work
                        {
                            blockedRight = true;
                        }
                    }
                }
                if (!blockedRight)
                {
                    // On this side, any arc crossing drops the column, so right - i can only pass
                    // with two straight-edge crossings.
                    foreach (Line s in lines)
                    {
                        if (splitLine2.intersects(s))
                        {
                            if (s.GetType().Name == "StraightLine")
                            {
                                if (s.intersectPoint(splitLine2) > 0 && s.intersectPoint(splitLine2) < 1)
                                {
                                    hits++;
                                }
                                else
                                {
                                    hits = 0;
                                    break;
                                }
                            }
                            else
                            {
                                hits = 0;
                                break;
                            }
                        }
                    }
                    if (hits == 2)
                    {
                        return start2.X;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Horizontal twin of SplitVertically. It cuts along the row at FindHorizontalSplitPoint,
        /// with the split line running from left - 1 to right + 1.
        /// </summary>
        public Polygon[] SplitHorizontally()
        {
            float hSplit = FindHorizontalSplitPoint();
            if (hSplit < 0)
            {
                return new Polygon[] { this };
            }

            Line splitLine = new StraightLine(new Vector2(left - 1, hSplit), new Vector2(right + 1, hSplit));
            Vector2 start = splitLine.start;
            Vector2 end = splitLine.end;
            int startIndex = -1;
            int endIndex = -1;

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].GetType().Name == "StraightLine")
                {
                    if (splitLine.intersects(lines[i]))
                    {
                        // The x position is the fraction times the split line's length plus left -
                        // 1. Example: left 0 and right 200 give length 202, so a fraction of 0.25
                        // maps to x 49.5.
                        float w = lines[i].intersectPoint(splitLine);
                        w *= splitLine.length;
                        w += left - 1;
                        if (startIndex < 0)
                        {
                            start.X = w;
                            startIndex = i;
                        }
                        else
                        {
                            end.X = w;
                            endIndex = i;
                        }
                    }
                }
                else
                {
                    if (((Arc)lines[i]).intersectsOnce(splitLine) == 1)
                    {
                        float xVal = ((Arc)lines[i]).GetThePointWhereAHorizontalLineIntersectsThisArc(splitLine.start.Y).X;
                        if (startIndex < 0)
                        {
                            start.X = xVal;
                            startIndex = i;
                        }
                        else
                        {
                            end.X = xVal;
                            endIndex = i;
                        }
                    }
                }
            }

            Polygon[] p = new Polygon[2];

            // The pieces are assembled exactly as in SplitVertically; see the trace there.
            int number = lines.Length - (endIndex - startIndex) + 2;
            Line[] allLines = new Line[number];

            for (int i = 0; i < startIndex; i++)
            {
                allLines[i] = lines[i];
            }
            allLines[startIndex] = lines[startIndex].StopAt(start);
            allLines[startIndex + 1] = new StraightLine(start, end);

            allLines[startIndex + 2] = lines[endIndex].StartAt(end);
            int j = endIndex + 1;
            for (int i = startIndex + 3; i < number; i++)
            {
                allLines[i] = lines[j];
                j++;
                if (j == lines.Length)
                {
                    j = 0;
                }
            }
            p[0] = new Polygon(allLines, gd, material, false);

            number = lines.Length + 4 - number;
            Line[] allOtherLines = new Line[number];

            allOtherLines[0] = lines[endIndex].StopAt(end);
            allOtherLines[1] = new StraightLine(end, start);

            allOtherLines[2] = lines[startIndex].StartAt(start);
            j = 3;
            for (int i = startIndex + 1; i < endIndex; i++)
            {
                allOtherLines[j] = lines[i];
                j++;
            }
            p[1] = new Polygon(allOtherLines, gd, material, false);

            return p;
        }

        /// <summary>
        /// Searches rows from the vertical middle outwards, testing top + i and bottom - i. It uses
        /// the same two-crossing, no-horizontal-edge rule as the vertical search, and arcs are
        /// again handled differently on the two sides.
        /// </summary>
        public float FindHorizontalSplitPoint()
        {
            float height = bottom - top;
            float start = height / 2;
            for (int i = (int)start; i > height / 4; i--)
            {
                Vector2 start1 = new Vector2(left - 1, top + i);
                Vector2 end1 = new Vector2(right + 1, top + i);

                Vector2 start2 = new Vector2(left - 1, bottom - i);
                Vector2 end2 = new Vector2(right + 1, bottom - i);

                Line splitLine1 = new StraightLine(start1, end1);
                int hits = 0;
                bool blockedTop = false;
                foreach (Line s in lines)
                {
                    if (s.GetType().Name == "StraightLine")
                    {
                        if (s.start.Y == s.end.Y && s.end.Y == splitLine1.start.Y)           // there is already a horizontal line there so it won't work
                        {
                            blockedTop = true;
                        }
                    }
                }
                if (!blockedTop)
                {
                    foreach (Line s in lines)
                    {
                        if (s.GetType().Name == "StraightLine")
                        {
                            if (splitLine1.intersects(s))
                            {
                                if (splitLine1.intersectPoint(s) > 0 && splitLine1.intersectPoint(s) < 1)
                                {
                                    hits++;
                                }
                                else
                                {
                                    hits = 0;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (((Arc)s).intersectsOnce(splitLine1) > 0)
                            {
                                if (((Arc)s).intersectsOnce(splitLine1) == 1)
                                {
                                    hits++;
                                }
                                else
                                {
                                    hits = 0;
                                    break;
                                }
                            }
                        }
                    }
                    if (hits == 2)
                    {
                        return start1.Y;
                    }
                }

                Line splitLine2 = new StraightLine(start2, end2);
                hits = 0;
                bool blockedBottom = false;
                foreach (Line s in lines)
                {
                    if (s.GetType().Name == "StraightLine")
                    {
                        if (s.start.Y == s.end.Y && s.end.Y == splitLine2.start.Y)           // there is already a horizontal line there so it won't work
                        {
                            blockedBottom = true;
                        }
                    }
                }
                if (!blockedBottom)
                {
                    foreach (Line s in lines)
                    {
                        if (splitLine2.intersects(s))
                        {
                            if (s.GetType().Name == "StraightLine")
                            {
                                if (s.intersectPoint(splitLine2) > 0 && s.intersectPoint(splitLine2) < 1)
                                {
                                    hits++;
                                }
                                else
                                {
                                    hits = 0;
                                    break;
                                }
                            }
                            else
                            {
                                hits = 0;
                                break;
                            }
                        }
                    }
                    if (hits == 2)
                    {
                        // end2.Y equals start2.Y, which is bottom - i.
                        return end2.Y;
                    }
                }
            }
            return -1;
        }

        public Polygon[] CheckSizeX()
        {
            int width = (int)((right - left) / 2048f) + 1;
            Polygon[] p = new Polygon[width];

            for (int i = 0; i < width; i++)
            {
                p[i] = Copy(true);

                Vector2 newLeftStart, newRightStart;
                newLeftStart = new Vector2((i + 1) * 2048, p[i].lines[0].start.Y);
                newRightStart = new Vector2((i + 1) * 2048, p[i].lines[2].start.Y);

                // A chained assignment stores the same Vector2 in both places. This links the
                // copy's edge ends to this polygon's edge starts at the stripe boundary.
                lines[0].start = p[i].lines[0].end = newLeftStart;
                lines[3].end = p[i].lines[1].start = newLeftStart;

                lines[2].end = p[i].lines[1].end = newRightStart;
                lines[3].start = p[i].lines[2].start = newRightStart;
            }
            return p;
        }

        public Polygon[] CheckSizeY()
        {
            int height = (int)((bottom - top) / 2048f) + 1;
            Polygon[] p = new Polygon[height];

            for (int i = 0; i < height; i++)
            {
                p[i] = Copy(true);

                Vector2 newLeftStart, newRightStart;
                newLeftStart = new Vector2(p[i].lines[0].start.X, (i + 1) * 2048);
                newRightStart = new Vector2(p[i].lines[2].start.X, (i + 1) * 2048);

                lines[2].end = p[i].lines[0].start = newLeftStart;
                lines[1].end = p[i].lines[0].end = newRightStart;

                lines[2].start = p[i].lines[1].start = newRightStart;
                lines[3].start = p[i].lines[3].end = newLeftStart;
            }
            return p;
        }

        private Line[] CheckLinesConnect(Line[] l)                              // going through every polygon being created to make sure that all points join up with no spaces in between is very inefficient, but I found some stupidly small bugs that caused polygons to be incorrect
        {
            // Sized at twice the input because each line can add at most one gap-bridging edge.
            Line[] newLines = new Line[l.Length * 2];
            int linesCounter = 0;
            for (int i = 0; i < l.Length; i++)
            {
                // Very flat arcs become straight lines. For radius 300, any arc shorter than 10 is
                // replaced.
                if (l[i].GetType().Name == "Arc")
                {
                    if (l[i].length < ((Arc)l[i]).radius / 30)
                    {
                        l[i] = new StraightLine(l[i].start, l[i].end);
                    }
                }

                // A line shorter than 0.1 is dropped, and the next line (wrapping to index 0) is
                // moved to start at its start so the ring stays joined. This writes into the
                // caller's array.
                Vector2 a = l[i].start - l[i].end;
                if (a.Length() < 0.1)
                {
                    int j = i + 1;
                    if (j == l.Length)
                    {
                        j = 0;
                    }
                    l[j] = l[j].StartAt(l[i].start);
                }
                else
                {
                    newLines[linesCounter] = l[i];
                    linesCounter++;
                    int j = i + 1;
                    if (j == l.Length)
                    {
                        j = 0;
                    }

                    // Uses exact Vector2 equality, so even a tiny float gap goes through the
                    // repair below.
                    if (l[i].end != l[j].start)                                     // if there   is a space at the end of this, try to fill it in
                    {
                        // A gap under a quarter of the two lines' average length is closed by
                        // moving endpoints; a wider gap gets a new straight bridging edge.
                        // Example: lengths 40 and 60 average 50, so a gap of 20 is snapped and a
                        // gap of 30 is bridged.
                        float size = (l[i].length + l[j].length) / 2;
                        if ((l[i].end - l[j].start).Length() < size / 2)
                        {
                            if (l[i].GetType().Name == "StraightLine" && l[j].GetType().Name == "StraightLine")
                            {
                                Vector2 colPoint = (l[j].start + l[i].end) / 2;
                                l[j] = l[j].StartAt(colPoint);
                                l[i] = l[i].StopAt(colPoint);
                                // The entry stored above still holds the line from before the
                                // snap, so it is replaced.
                                newLines[linesCounter - 1] = l[i].StopAt(colPoint);
                                // When the next line wraps to index 0, its copy was already stored
                                // in the output, so the stored first entry must be moved too.
                                if (j == 0)
                                {
                                    newLines[0] = newLines[0].StartAt(colPoint);
                                }
                            }
                            else if (l[i].GetType().Name == "Arc" && l[j].GetType().Name == "Arc")
                            {
                                Vector2 colPoint = (l[j].start + l[i].end) / 2;
                                l[j] = l[j].StartAt(colPoint);
                                l[i] = l[i].StopAt(colPoint);
                                newLines[linesCounter - 1] = l[i].StopAt(colPoint);
                                if (j == 0)
                                {
                                    newLines[0] = newLines[0].StartAt(colPoint);
                                }
                            }
                            else if (l[i].GetType().Name == "Arc")
                            {
                                l[j] = l[j].StartAt(l[i].end);
                                if(j == 0)
                                {
                                    newLines[0] = newLines[0].StartAt(l[i].end);
                                }
                            }
                            else
                            {
                                l[i] = l[i].StopAt(l[j].start);
                                newLines[linesCounter - 1] = l[i].StopAt(l[j].start);
                            }
                        }
                        else
                        {
                            newLines[linesCounter] = new StraightLine(l[i].end, l[j].start);
                            linesCounter++;
                        }
                    }
                }
            }

            // Trims the work array to the lines actually kept.
            Line[] lin = new Line[linesCounter];
            for (int i = 0; i < linesCounter; i++)
            {
                lin[i] = newLines[i];
            }
            return lin;
        }

        public override void  ObjectConstructor()
        {
        }

        /// <summary>
        /// Writes the material's index in ObjectHandler.materials, or -1 if Equals matches none,
        /// then each line's text, all joined by ';'. The trailing separator is trimmed. The string
        /// constructor reads this layout back and clamps -1 to 0.
        /// </summary>
        public override string ToString()
        {
            string code = "";
            int tag = -1;
            for (int i = 0; i < ObjectHandler.materials.Length; i++)
            {
                if (material.Equals(ObjectHandler.materials[i]))
                {
                    tag = i;
                    break;
                }
            }
            code += tag.ToString() + ";";
            for (int i = 0; i < lines.Length; i++)
            {
                code += lines[i].ToString() + ";";
            }

            char[] charSeparators = new char[] { ';' };
            code = code.TrimEnd(charSeparators);

            return code;
        }

        /// <summary>
        /// Runs once per update and returns o unchanged. It refreshes onScreen, releases old burn
        /// layers under memory pressure, disposes finishedTex while off screen, and completes a
        /// pending explosion.
        /// </summary>
        public override GameObject[][] ClassUpdate(GameObject[][] o, float timeMultiple)
        {
            onScreen = IsOnScreen();

            if (burnTex != null)
            {
                burnAge++;
                // The burn layer is freed only when the global pixel tally is above 12,000,000,
                // the polygon is off screen, and more than 1800 updates have passed since the last
                // burn.
                if (ObjectHandler.pixels > 12000000)
                {
                    if (onScreen <= 0 && burnAge > 1800)
                    {
                        // Subtracts the same width * height that AddBurn added when it created the
                        // layer.
                        int pix = burnTex.Width * burnTex.Height;
                        ObjectHandler.pixels -= pix;
                        burnTex.Dispose();
                        burnTex = null;
                        burnAge = 0;
                    }
                }
            }

            // Disposing finishedTex here is safe for drawing, because ClassDraw rebuilds it
            // whenever it is null or disposed.
            if (onScreen <= 0)
            {
                if (finishedTex != null)
                {
                    if (!finishedTex.IsDisposed)
                    {
                        finishedTex.Dispose();
                    }
                }
            }

            if (needsFinishing > 0)
            {
                // Replays the stored rectangle. With needsFinishing at 1, this call does the
                // actual texture work.
                ModifyTex(ExploRect, true);
            }
            return o;
        }

        /// <summary>
        /// Works in two phases. A call with needsFinishing 0 only saves r and sets the stage to 1.
        /// The next call burns around the saved centre and, for destructable materials, cuts holes
        /// in each layer. Any other stage value does nothing.
        /// </summary>
        public void ModifyTex(Rectangle r, bool bomb)
        {
            if (needsFinishing == 0)
            {
                ExploRect = r;
                needsFinishing = 1;
                return;
            }
            if (needsFinishing == 1)
            {
                if (alphaTex == null)
                {
                    // Builds the mask on demand for polygons that were created without one.
                    alphaTex = CreateTex(gd, material.tex, Vector2.Zero);
                }
                Vector2 p = new Vector2(ExploRect.Center.X, ExploRect.Center.Y);
                // The burn radius comes from r, while the centre and hole radius come from
                // ExploRect. These match when ClassUpdate passes ExploRect back in.
                AddBurn(p, r.Width / 2, ObjectHandler.burnTex, 0.9f);
                if (material.destructable)
                {
                    // AddHole disposes the texture it is given and returns a new one, so every
                    // layer must be reassigned from its result.
                    alphaTex = AddHole(p, ExploRect.Width / 2, alphaTex);
                    // Disposing finishedTex makes ClassDraw rebuild it from the new mask.
                    if (finishedTex != null)
                    {
                        finishedTex.Dispose();
                    }
                    if (hasGrass)
                    {
                        grassTex = AddHole(p, ExploRect.Width / 2, grassTex);
                    }
                    // The burn is stamped before the hole is cut, so the hole also removes the
                    // scorch inside the crater.
                    burnTex = AddHole(p, ExploRect.Width / 2, burnTex);
                }
                needsFinishing = 0;
                Game1.refl.lastScroll.X -= 1;
            }
        }

        /// <summary>
        /// Draws grass into a transparent target the size of alphaTex, so alphaTex must already
        /// exist. If nothing is drawn, the target is disposed and grassTex is left as it was; if
        /// something is drawn, it becomes grassTex and its pixels are added to the global tally.
        /// </summary>
        public void AddGrass(Texture2D t, Polygon[] polys)
        {
            hasGrass = false;

            RenderTarget2D input = Game1.CreateDXTRenderTarget(gd, alphaTex.Width, alphaTex.Height);
            gd.SetRenderTarget(input);
            gd.Clear(Color.Transparent);
            SpriteBatch sb2 = new SpriteBatch(gd);
            sb2.Begin();

            for (int i = 0; i < lines.Length; i++)
            {
                // Only edges whose normal has negative Y, and all arcs, get grass.
                if (lines[i].normal().Y < 0 || lines[i].GetType().Name == "Arc")
                {
                    if (lines[i].DrawGrass(sb2, t, new Vector2(tLeft, tTop), grassSize, polys))
                    {
                        hasGrass = true;
                    }

                    int j = i + 1;
                    if (j == lines.Length)
                    {
                        j = 0;
                    }
                    // At a joint between two upward-facing edges, a grass sprite is added when the
                    // angle between them is greater than the first edge's end angle.
                    if (lines[i].GetType().Name == "StraightLine" || (lines[i].GetType().Name == "Arc" && lines[i].AngleEnd() >= -Math.PI / 2 && lines[i].AngleEnd() <= Math.PI / 2))
                    {
                        if (lines[j].GetType().Name == "StraightLine" && lines[j].normal().Y < 0 || lines[j].GetType().Name == "Arc" && lines[j].AngleStart() >= -Math.PI / 2 && lines[j].AngleStart() <= Math.PI / 2)
                        {
                            float a1 = lines[i].AngleWith(lines[j]);
                            if (a1 > lines[i].AngleEnd())
                            {
                                // v is in texture coordinates; v2 is the world point 4 units above
                                // the joint. No tuft is placed if v2 lies inside any polygon in
                                // polys.
                                Vector2 v = lines[i].end - new Vector2(tLeft, tTop);
                                Vector2 v2 = v + new Vector2(tLeft, tTop - 4);
                                bool useV = true;
                                for (int p = 0; p < polys.Length; p++)
                                {
                                    if (polys[p].Contains(v2))
                                    {
                                        useV = false;
                                    }
                                }
                                if (useV)
                                {
                                    Vector2 dFromPoint = lines[i].start - lines[i].end;
                                    dFromPoint.Normalize();
                                    dFromPoint *= 5;
                                    v += dFromPoint;
                                    hasGrass = true;
                                    // The origin is the sprite's bottom centre, and the scale sets
                                    // its height to grassSize. Example: a 40-pixel-tall sprite
                                    // with grassSize 20 is drawn at half size.
                                    sb2.Draw(t, v, null, Color.White, a1, new Vector2(t.Width / 2, t.Height), grassSize / t.Height, SpriteEffects.None, 1);
                                }
                            }
                        }
                    }
                }
            }

            sb2.End();
            sb2.Dispose();
            gd.SetRenderTarget(null);

            if (hasGrass)
            {
                ObjectHandler.pixels += input.Width * input.Height;
                grassTex = input;
            }
            else
            {
                input.Dispose();
            }
        }

        /// <summary>
        /// Redraws t through the Game1.explosion effect into a new target of the same size and
        /// format, then disposes t. Callers must keep the returned texture. The centre is given in
        /// texture coordinates. Example: p (300, 200) with tLeft 100 and tTop 50 is passed as (200,
        /// 150).
        /// </summary>
        Texture2D AddHole(Vector2 p, int radius, Texture2D t)
        {
            RenderTarget2D input = new RenderTarget2D(gd, t.Width, t.Height, false, t.Format, DepthFormat.None);
            gd.SetRenderTarget(input);
            gd.Clear(Color.Transparent);
            SpriteBatch sb2 = new SpriteBatch(gd);
            sb2.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, Game1.explosion);

            Game1.explosion.Parameters["X"].SetValue(p.X - tLeft);
            Game1.explosion.Parameters["Y"].SetValue(p.Y - tTop);
            Game1.explosion.Parameters["size"].SetValue(radius);
            Game1.explosion.Parameters["width"].SetValue(tRight - tLeft);
            Game1.explosion.Parameters["height"].SetValue(tBottom - tTop);
            Game1.explosion.Parameters["hole"].SetValue(material.destructable);
            Game1.explosion.Parameters["PolyTex"].SetValue(t);
            Game1.explosion.Parameters["burn"].SetValue(false);

            sb2.Draw(t, new Vector2(0, 0), Color.White);

            sb2.End();
            sb2.Dispose();
            gd.SetRenderTarget(null);
            t.Dispose();

            return input;
        }

        void AddBurn(Vector2 p, int radius, Texture2D t, float alph)
        {
            burnAge = 0;
            // The sprite is scaled so that one third of its width covers the blast diameter.
            // Example: a 300-wide sprite with radius 50 gives divideBy 100 and scale 1, so it is
            // drawn 300 wide, three times the 100 diameter.
            int divideBy = t.Width / 3;
            float sizeDiv = radius * 2f / divideBy;
            p.X = p.X - tLeft;
            p.Y = p.Y - tTop;
            // The first burn creates an empty DXT5 layer the size of the mask and adds its pixels
            // to the global tally.
            if (burnTex == null)
            {
                burnTex = new Texture2D(gd, alphaTex.Width, alphaTex.Height, false, SurfaceFormat.Dxt5);
                ObjectHandler.pixels += burnTex.Width * burnTex.Height;
            }

            RenderTarget2D input = new RenderTarget2D(gd, alphaTex.Width, alphaTex.Height, false, SurfaceFormat.Dxt5, DepthFormat.None);
            gd.SetRenderTarget(input);
            gd.Clear(Color.Transparent);
            SpriteBatch sb2 = new SpriteBatch(gd);
            sb2.Begin();

            // Copies the old burn layer, then stamps the new sprite on top, centred on p, faded by
            // alph and rotated by texRot.
            sb2.Draw(burnTex, Vector2.Zero, Color.White);
            sb2.Draw(t, p, null, Color.White * alph, texRot, new Vector2(t.Width / 2, t.Height / 2), (float)sizeDiv, SpriteEffects.None, 1);
            sb2.End();
            sb2.Dispose();
            gd.SetRenderTarget(null);

            burnTex.Dispose();
            burnTex = input;

            // The mask is alphaTex alone, or alphaTex combined with grassTex when the polygon has
            // grass, so scorch can also show on the grass.
            Texture2D mergedTexes = alphaTex;
            if (hasGrass)
            {
                input = new RenderTarget2D(gd, alphaTex.Width, alphaTex.Height);
                gd.SetRenderTarget(input);
                gd.Clear(Color.Transparent);
                sb2 = new SpriteBatch(gd);
                sb2.Begin();

                sb2.Draw(alphaTex, Vector2.Zero, Color.White);
                sb2.Draw(grassTex, Vector2.Zero, Color.White);
                sb2.End();
                sb2.Dispose();
                gd.SetRenderTarget(null);

                mergedTexes = input;
            }

            input = new RenderTarget2D(gd, alphaTex.Width, alphaTex.Height, false, SurfaceFormat.Dxt5, DepthFormat.None);
            gd.SetRenderTarget(input);
            gd.Clear(Color.Transparent);
            sb2 = new SpriteBatch(gd);
            // Masks the burn layer with Game1.alpha, so scorch only remains where the polygon or
            // its grass is drawn.
            sb2.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, Game1.alpha);
            Game1.alpha.Parameters["MaskTexture"].SetValue(mergedTexes);
            Game1.alpha.Parameters["refl"].SetValue(false);

            sb2.Draw(burnTex, Vector2.Zero, Color.White);

            sb2.End();
            sb2.Dispose();
            gd.SetRenderTarget(null);

            burnTex.Dispose();
            burnTex = input;
            // Only the temporary merged target is disposed. When there is no grass, mergedTexes is
            // alphaTex itself and must be kept.
            if (hasGrass)
                mergedTexes.Dispose();

            // refl is switched off only for this pass and set back to true afterwards, for later
            // users of the shared effect.
            Game1.alpha.Parameters["refl"].SetValue(true);
        }

        /// <summary>
        /// Shifts every line in place. Arc centres move with their endpoints, so each arc keeps its
        /// shape.
        /// </summary>
        public void Move(Vector2 v)
        {
            foreach(Line l in lines)
            {
                l.start += v;
                l.end += v;

                if (l.GetType().Name == "Arc")
                {
                    ((Arc)l).centre += v;
                }
            }
            string p = ToString();
            Polygon new_p = new Polygon(p, gd);
        }

        /// <summary>
        /// Builds the mask texture: one byte per pixel, filled by GetMask, with each byte b stored
        /// as Color(b, b, b, b). Inside pixels become opaque white and outside pixels transparent.
        /// Example: a 100 by 50 box with grassSize 20 gives 140 by 70, so 9800 bytes. Because
        /// GetBounds leaves the box as whole numbers, the array length and the texture size agree.
        /// </summary>
        public Texture2D CreateTex(GraphicsDevice gd, Texture2D[] t, Vector2 scroll)
        {
            byte[] b = new byte[(int)((right - left + grassSize * 2) * (bottom - top + grassSize))];
            GetMask(b);

            int width = (int)(right - left) + (int)(grassSize * 2);
            int height = (int)(bottom - top) + (int)grassSize;
            // The texture is created on FaceDesigner.gd, not on the gd argument.
            Texture2D tx = new Texture2D(FaceDesigner.gd, width, height, false, SurfaceFormat.Color);
            tx.SetData(Array.ConvertAll(b, a => new Color(a, a, a, a)), 0, width * height);
            return tx;
        }

        /// <summary>
        /// Tiles each material texture in order across a target the size of alphaTex, then draws
        /// the result through the Game1.alpha effect with alphaTex as the mask. The caller owns the
        /// returned texture.
        /// </summary>
        Texture2D DrawTex(GraphicsDevice gd, Texture2D[] tex, Vector2 scroll)
        {
            if (alphaTex == null)
            {
                PrepareTex();
            }

            RenderTarget2D input = new RenderTarget2D(FaceDesigner.gd, alphaTex.Width, alphaTex.Height);
            // From here on all drawing uses FaceDesigner.gd, whatever gd was passed in.
            gd = FaceDesigner.gd;
            gd.SetRenderTarget(input);
            gd.Clear(Color.Transparent);
            SpriteBatch sb2 = new SpriteBatch(gd);
            sb2.Begin();

            foreach (Texture2D mat in tex)
            {
                // The tiling phase comes from left's remainder by the tile size, minus scroll.
                // Example: a 256-wide tile with left 300 gives a1 = 256 - 44 = 212, so tiles start
                // at x -44, 212, 468, and so on.
                float a1 = mat.Width - ((left - texAnchor.X) % mat.Width);
                float a2 = mat.Height - ((top - texAnchor.Y) % mat.Height);
                a1 = a1 - scroll.X;
                a2 = a2 - scroll.Y;
                for (int i = -mat.Width; i < input.Width; i += mat.Width)
                {
                    for (int j = -mat.Height; j < input.Height; j += mat.Height)
                    {
                        sb2.Draw(mat, new Vector2(i + a1, j + a2), Color.White);
                    }
                }
            }
            sb2.End();
            sb2.Dispose();
            gd.SetRenderTarget(null);

            Texture2D mergedTexes = input;
            input = new RenderTarget2D(gd, alphaTex.Width, alphaTex.Height);
            gd.SetRenderTarget(input);
            gd.Clear(Color.Transparent);
            sb2 = new SpriteBatch(gd);
            sb2.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, Game1.alpha);
            Game1.alpha.Parameters["MaskTexture"].SetValue(alphaTex);
            Game1.alpha.Parameters["refl"].SetValue(false);

            sb2.Draw(mergedTexes, Vector2.Zero, Color.White);

            sb2.End();
            sb2.Dispose();
            gd.SetRenderTarget(null);
            // Only the intermediate tiled image is disposed; the masked result is returned.
            mergedTexes.Dispose();
            Game1.alpha.Parameters["refl"].SetValue(true);

            return input;
        }

        void GetMask(byte[] b)      // stores pixel colors for image
        {
            for (int i = 0; i < b.Length; i++)
            {
                int y, x;
                // Index i walks row by row over a grid right - left + 2 * grassSize wide, whose
                // first cell is the world point (left - grassSize, top - grassSize). Example: with
                // left 100 and grassSize 20, index 0 is x 80 and index 20 is x 100.
                y = (int)(i / (right + grassSize - (left - grassSize)));
                x = (int)(i % (right + grassSize - (left - grassSize)));
                x = (int)(x + (left - grassSize));
                y = (int)(y + (top - grassSize));

                // Only points inside the box horizontally and at or below top are tested. All
                // other cells stay 0.
                if (x >= left && x <= right && y >= top)
                {
                    float d = ContainsDist(new Vector2(x, y));
                    // For a point outside, |d| is the distance to the next edge, so that many
                    // cells are skipped without testing.
                    if (d < 0)
                    {
                        d *= -1;
                        // width is set in GetBounds to the padded row width. A distance that large
                        // means no edge was found, so the run is clipped to the end of the padded
                        // row.
                        if (d >= width)
                        {
                            d = (int)(right + grassSize - x);
                        }
                        i += (int)d;
                    }
                    else
                    {
                        if (d >= width)
                        {
                            d = (int)(right + grassSize - x);
                        }
                        b[i] = 255;
                        // Ice and Rubber fill d - 1 cells after i. Other materials fill d cells
                        // and, on the top row, also fill the cells just above. Example: d 5 at i
                        // 100 fills 101 to 105, and the for loop then continues at 106.
                        if(material.name == "ice" || material.name == "Rubber")
                        {
                            for(int j = 1 ; j < d ; j++)
                            {
                                b[i + j] = 255;
                            }
                        }
                        else for (int j = 1; j <= d; j++)
                        {
                            if (y == top)
                            {
                                b[i + j - (int)(right + grassSize - (left - grassSize))] = 255;
                            }
                            b[i + j] = 255;
                        }
                        i += (int)d;
                    }
                }
            }
        }

        /// <summary>
        /// Edits an RGBA byte array, four bytes per pixel, for a texture tRight - tLeft wide. r2 is
        /// r1 doubled around the same centre. With bomb set, pixels within r1's radius lose their
        /// alpha, and pixels in the ring out to r2's radius that lie inside the polygon are
        /// darkened. Without bomb, alpha is cleared outside the polygon.
        /// </summary>
        void NEWModifyMask(byte[] b, Rectangle r1, bool bomb)
        {
            r1.X = r1.X - (int)tLeft;
            r1.Y = r1.Y - (int)tTop;
            Rectangle r2 = new Rectangle(r1.X - r1.Width / 2, r1.Y - r1.Height / 2, r1.Width * 2, r1.Height * 2);
            float r1Radius = r1.Width / 2;
            float r2Radius = r2.Width / 2;
            // The centre is taken before clamping, so trimming the rectangles to the texture does
            // not move the circle.
            Vector2 centre = new Vector2((r1.Right + r1.Left) / 2, (r1.Top + r1.Bottom) / 2);
            if (r1.Left < 0)
            {
                r1.Width = r1.Right;
                r1.X = 0;
            }
            else if (r1.Right > tRight - tLeft)
            {
                r1.Width = (int)(tRight - tLeft) - r1.Left;
            }
            if (r1.Top < 0)
            {
                r1.Height = r1.Bottom;
                r1.Y = 0;
            }
            else if (r1.Bottom > tTop - tBottom)
            {
                r1.Height = (int)(tBottom - tTop) - r1.Top;
            }
            if (r2.Left < 0)
            {
                r2.Width = r2.Right;
                r2.X = 0;
            }
            else if (r2.Right > tRight - tLeft)
            {
                r2.Width = (int)(tRight - tLeft) - r2.Left;
            }
            if (r2.Top < 0)
            {
                r2.Height = r2.Bottom;
                r2.Y = 0;
            }
            else if (r2.Bottom > tTop - tBottom)
            {
                r2.Height = (int)(tBottom - tTop) - r2.Top;
            }
            // Byte offsets of r2's first and last pixel. Every whole row in between is walked, not
            // only r2's columns.
            int start = (int)(r2.Top * (tRight - tLeft) + r2.Left) * 4;
            int end = (int)(r2.Bottom * (tRight - tLeft) + r2.Right) * 4;
            if (end >= b.Length)
            {
                end = b.Length - 1;
            }

            for (int i = start; i <= end; i += 4)
            {
                int y, x;
                y = (int)((i / 4) / (tRight - tLeft));
                x = (int)((i / 4) - y * (tRight - tLeft));
                x = (int)(x + tLeft);
                y = (int)(y + tTop);
                if (bomb)
                {
                    Vector2 p = new Vector2(x - tLeft, y - tTop);
                    if ((p - centre).Length() < r1Radius)
                    {
                        b[i + 3] = 0;
                    }
                    else if ((p - centre).Length() < r2Radius && Contains(new Vector2(x, y)))
                    {
                        // fade rises from 0 at r1's radius to 1 at r2's radius, which is twice as
                        // far. Example: radius 20 and distance 30 give 0.5, halving the RGB
                        // values.
                        float fade = ((p - centre).Length() - r1Radius) / r1Radius;
                        if (fade < 1)
                        {
                            b[i] = (byte)(b[i] * fade);
                            b[i + 1] = (byte)(b[i + 1] * fade);
                            b[i + 2] = (byte)(b[i + 2] * fade);
                        }
                    }
                }
                else
                {
                    if (!Contains(new Vector2(x, y)))
                    {
                        b[i + 3] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Works like NEWModifyMask but with r2 three times r1, and the pass may cover only part of
        /// the pixel range, chosen by needsFinishing. Within r2's columns, a bomb clears pixels
        /// within r1's radius for destructable materials and otherwise restores alpha from oldTex.
        /// Without bomb, pixels outside the polygon are cleared.
        /// </summary>
        void ModifyMask(byte[] b, Rectangle r1, bool bomb)              // edits the pixel colour values such that they can draw a rectangle around the explosion
        {
            Random rand = new Random();
            r1.X = r1.X - (int)tLeft;
            r1.Y = r1.Y - (int)tTop;
            Rectangle r2 = new Rectangle(r1.X - r1.Width, r1.Y - r1.Height, r1.Width * 3, r1.Height * 3);
            float r1Radius = r1.Width / 2;
            float r2Radius = r2.Width / 2;
            Vector2 centre = new Vector2((r1.Right + r1.Left) / 2, (r1.Top + r1.Bottom) / 2);
            if (r1.Left < 0)
            {
                r1.Width = r1.Right;
                r1.X = 0;
            }
            else if (r1.Right > tRight - tLeft)
            {
                r1.Width = (int)(tRight - tLeft) - r1.Left;
            }
            if (r1.Top < 0)
            {
                r1.Height = r1.Bottom;
                r1.Y = 0;
            }
            else if (r1.Bottom > tTop - tBottom)
            {
                r1.Height = (int)(tBottom - tTop) - r1.Top;
            }
            if (r2.Left < 0)
            {
                r2.Width = r2.Right;
                r2.X = 0;
            }
            else if (r2.Right > tRight - tLeft)
            {
                r2.Width = (int)(tRight - tLeft) - r2.Left;
            }
            if (r2.Top < 0)
            {
                r2.Height = r2.Bottom;
                r2.Y = 0;
            }
            else if (r2.Bottom > tTop - tBottom)
            {
                r2.Height = (int)(tBottom - tTop) - r2.Top;
            }
            int start = (int)(r2.Top * (tRight - tLeft) + r2.Left);
            int end = (int)(r2.Bottom * (tRight - tLeft) + r2.Right);
            if (end * 4 >= b.Length)
            {
                end = (b.Length - 1) / 4;
            }

            // For a range 0 to 1000: stage 1 edits everything and resets to 0; stage 2 edits 250
            // to 625; stage 3 edits 375 to 750; stage 4 edits 750 to 1000 and resets. Any other
            // stage edits the full range and is left unchanged.
            if (needsFinishing == 1)
            {
                needsFinishing = 0;
            }
            else if (needsFinishing == 2)
            {
                needsFinishing = 3;
                start = start + (end - start) / 4;
                end = (start + end) / 2;
            }
            else if (needsFinishing == 3)
            {
                needsFinishing = 4;
                end = end - (end - start) / 4;
                start = (start + end) / 2;
            }
            else if (needsFinishing == 4)
            {
                needsFinishing = 0;
                start = end - (end - start) / 4;
            }
            // Pixel indices become byte offsets; each pixel is four bytes.
            start = start * 4;
            end = end * 4;

            for (int i = start; i <= end; i += 4)
            {
                int y, x;
                y = (int)((i / 4) / (tRight - tLeft));
                // Adding 0.5 before the cast rounds the column when the texture width is
                // fractional.
                x = (int)((i / 4) % (tRight - tLeft) + 0.5f);
                if (x <= r2.Right && x >= r2.Left)
                {
                    x = (int)(x + tLeft);
                    y = (int)(y + tTop);
                    if (bomb)
                    {
                        Vector2 p = new Vector2(x - tLeft, y - tTop);
                        if ((p - centre).Length() < r1Radius && material.destructable)
                        {
                            b[i] = 0;
                            b[i + 1] = 0;
                            b[i + 2] = 0;
                            b[i + 3] = 0;
                        }
                        else
                        {
                            b[i + 3] = oldTex[i + 3];
                        }
                    }
                    else
                    {
                        if (!Contains(new Vector2(x, y)))
                        {
                            b[i] = 0;
                            b[i + 1] = 0;
                            b[i + 2] = 0;
                            b[i + 3] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears alpha inside a circle the width of r (bomb) or outside the polygon (no bomb), one
        /// part of the range per call. The stages run 0 to 1 to 2 to 3 and back to 0. For a range 0
        /// to 1000 they edit 0 to 250, 250 to 625, 375 to 750 and 750 to 1000, so four calls cover
        /// all of it.
        /// </summary>
        void OLDModifyMask(byte[] b, Rectangle r, bool bomb)              // edits the pixel colour values such that they can draw a rectangle around the explosion
        {
            r.X = r.X - (int)tLeft;
            r.Y = r.Y - (int)tTop;
            float radius = r.Width / 2;
            Vector2 centre = new Vector2((r.Right + r.Left) / 2, (r.Top + r.Bottom) / 2);
            if (r.Left < 0)
            {
                r.Width = r.Right;
                r.X = 0;
            }
            else if (r.Right > tRight - tLeft)
            {
                r.Width = (int)(tRight - tLeft) - r.Left;
            }
            if (r.Top < 0)
            {
                r.Height = r.Bottom;
                r.Y = 0;
            }
            else if (r.Bottom > tTop - tBottom)
            {
                r.Height = (int)(tBottom - tTop) - r.Top;
            }
            int start = (int)(r.Top * (tRight - tLeft) + r.Left);
            int end = (int)(r.Bottom * (tRight - tLeft) + r.Right);
            if (end * 4 >= b.Length)
            {
                end = (b.Length - 1) / 4;
            }

            if (needsFinishing == 0)
            {
                needsFinishing = 1;
                end = start + (end - start) / 4;
            }
            else if (needsFinishing == 1)
            {
                needsFinishing = 2;
                start = start + (end - start) / 4;
                end = (start + end) / 2;
            }
            else if (needsFinishing == 2)
            {
                needsFinishing = 3;
                end = end - (end - start) / 4;
                start = (start + end) / 2;
            }
            else if (needsFinishing == 3)
            {
                needsFinishing = 0;
                start = end - (end - start) / 4;
            }
            start = start * 4;
            end = end * 4;

            for (int i = start; i <= end; i += 4)
            {
                int y, x;
                y = (int)((i / 4) / (tRight - tLeft));
                x = (int)((i / 4) - y * (tRight - tLeft));
                x = (int)(x + tLeft);
                y = (int)(y + tTop);
                if (bomb)
                {
                    Vector2 p = new Vector2(x - tLeft, y - tTop);
                    if ((p - centre).Length() < radius)
                    {
                        b[i + 3] = 0;
                    }
                }
                else
                {
                    if (!Contains(new Vector2(x, y)))
                    {
                        b[i + 3] = 0;
                    }
                }
            }
        }

        public void Reverse()       // polygons must always be drawn clockwise to work, so if the user draws it counter clockwise, this reorders its points in a clockwise way
        {
            Line[] l = new Line[lines.Length];
            int count = 0;
            for (int i = lines.Length - 1; i >= 0 ; i--)
            {
                Line j = lines[i];
                if (j.GetType().Name == "Arc")
                {
                    // An arc is rebuilt with its endpoints swapped and inny flipped, which traces
                    // the same curve backwards.
                    l[count] = new Arc(j.end, j.start, ((Arc)j).centre, !((Arc)j).inny);
                }
                else
                {
                    l[count] = new StraightLine(j.end, j.start);
                }
                count++;
            }
            // New line k is old line L - 1 - k reversed, so each end still meets the next start.
            lines = l;
        }

        public bool InsideOut()                                                 // if a polygon is inside out, it would be facing the wrong way, so this checks for it
        {
            // Steps from the first edge's midpoint along its normal. If that point is inside, the
            // normal faces inward and the ring needs reversing.
            Vector2 point = lines[0].mid() + lines[0].normal();
            Vector2 mid = lines[0].mid();
            Vector2 normal = lines[0].normal();

            if (Contains(point))
            {
                return true;
            }
            return false;
        }

        public void GetBounds(Rectangle r, int j)                               // creates the bounds around a polygon, called when a new polygon is created
        {
            if (lines.Length > 0)
            {
                if (r.Width <= 0)                                                   // i originally tried modifying an already existing texture when a new polygon was created, and this was used to update the areas that needed to be updated, but since i made the grass textures seperate to the mask, this has become useless
                {
                    left = right = lines[0].start.X;
                    top = bottom = lines[0].start.Y;

                    // Straight lines add only their start points, since in a closed ring every end
                    // is some line's start. Arcs add their full extents, because an arc can bulge
                    // past both endpoints.
                    foreach (Line l in lines)
                    {
                        if (l.GetType().Name == "StraightLine")
                        {
                            if (l.start.X < left)
                            {
                                left = l.start.X;
                            }
                            else if (l.start.X > right)
                            {
                                right = l.start.X;
                            }
                            if (l.start.Y > bottom)
                            {
                                bottom = l.start.Y;
                            }
                            else if (l.start.Y < top)
                            {
                                top = l.start.Y;
                            }
                        }
                        else
                        {
                            if (((Arc)l).Left() < left)
                            {
                                left = ((Arc)l).Left();
                            }
                            if (((Arc)l).Right() > right)
                            {
                                right = ((Arc)l).Right();
                            }
                            if (((Arc)l).Top() < top)
                            {
                                top = ((Arc)l).Top();
                            }
                            if (((Arc)l).Bottom() > bottom)
                            {
                                bottom = ((Arc)l).Bottom();
                            }
                        }
                    }

                    // Casting truncates toward zero, so left and top drop their fraction and right
                    // and bottom round. Example: left 10.7 becomes 10 and right 99.6 becomes 100.
                    right = (int)(right + 0.5f);
                    left = (int)(left);
                    bottom = (int)(bottom + 0.5f);
                    top = (int)(top);
                    // Example with box 0 to 100 by 0 to 60 and grassSize 20: width and size are
                    // 140, pos is (49, 20), and the texture box is -20 to 120 by -20 to 60. pos.Y
                    // is the centre of that texture box, and pos.X is one unit left of its centre.
                    width = right - left + grassSize * 2;
                    size = Math.Max(right - left, bottom - top) + grassSize * 2;
                    pos.X = (left + right) / 2 - 1;
                    pos.Y = ((top - grassSize) + bottom) / 2;
                    sharesTex = j;

                    tRight = right + grassSize;
                    tLeft = left - grassSize;
                    tTop = top - grassSize;
                    tBottom = bottom;
                }
                else
                {
                    // A positive width skips the bounds entirely and hands r to ModifyTex.
                    ModifyTex(r, true);
                }
            }
        }

        /// <summary>
        /// Sets the texture box and builds the mask only when both texture sides are under 4096.
        /// Otherwise alphaTex keeps its previous value.
        /// </summary>
        public void PrepareTex()                // creates the black and white mask used with this polygon
        {
            tRight = right + grassSize;
            tLeft = left - grassSize;
            tTop = top - grassSize;
            tBottom = bottom;

            if (tRight - tLeft < 4096 && tBottom - tTop < 4096)
            {
                alphaTex = CreateTex(gd, material.tex, Vector2.Zero);
            }
        }

        /// <summary>
        /// Takes the source's textures by reference, along with its texture box, pos and sharesTex,
        /// so both polygons draw the same texture objects.
        /// </summary>
        public void CopyTex(Polygon source)
        {
            pos = source.pos;
            alphaTex = source.alphaTex;
            burnTex = source.burnTex;
            grassTex = source.grassTex;
            tLeft = source.tLeft;
            tRight = source.tRight;
            tTop = source.tTop;
            tBottom = source.tBottom;
            hasGrass = source.hasGrass;
            sharesTex = source.sharesTex;
        }

        /// <summary>
        /// Same box computation as the int overload. The texture box and mask are set only when
        /// makeTex is true; otherwise tLeft and the other texture fields keep their earlier values,
        /// which are 0 on a new object. A positive-width r does nothing here.
        /// </summary>
        public void GetBounds(Rectangle r, bool makeTex)                               // creates the bounds around a polygon, called when a new polygon is created
        {
            if (lines.Length > 0)
            {
                if (r.Width <= 0)                                                   // i originally tried modifying an already existing texture when a new polygon was created, and this was used to update the areas that needed to be updated, but since i made the grass textures seperate to the mask, this has become useless
                {
                    left = right = lines[0].start.X;
                    top = bottom = lines[0].start.Y;

                    foreach (Line l in lines)
                    {
                        if (l.GetType().Name == "StraightLine")
                        {
                            if (l.start.X < left)
                            {
                                left = l.start.X;
                            }
                            else if (l.start.X > right)
                            {
                                right = l.start.X;
                            }
                            if (l.start.Y > bottom)
                            {
                                bottom = l.start.Y;
                            }
                            else if (l.start.Y < top)
                            {
                                top = l.start.Y;
                            }
                        }
                        else
                        {
                            if (((Arc)l).Left() < left)
                            {
                                left = ((Arc)l).Left();
                            }
                            if (((Arc)l).Right() > right)
                            {
                                right = ((Arc)l).Right();
                            }
                            if (((Arc)l).Top() < top)
                            {
                                top = ((Arc)l).Top();
                            }
                            if (((Arc)l).Bottom() > bottom)
                            {
                                bottom = ((Arc)l).Bottom();
                            }
                        }
                    }

                    right = (int)(right + 0.5f);
                    left = (int)(left);
                    bottom = (int)(bottom + 0.5f);
                    top = (int)(top);
                    width = right - left + grassSize * 2;
                    size = Math.Max(right - left, bottom - top) + grassSize * 2;
                    pos.X = (left + right) / 2 - 1;
                    pos.Y = ((top - grassSize) + bottom) / 2;
                    if (makeTex)
                    {
                        tRight = right + grassSize;
                        tLeft = left - grassSize;
                        tTop = top - grassSize;
                        tBottom = bottom;
                        alphaTex = CreateTex(gd, material.tex, Vector2.Zero);           // right now, the material of the polygon also stores the texture to use, but if i wanted different textures to do the same thing, you could change this line to contain a seperate parameter for texture
                    }
                }
            }
        }

        /// <summary>
        /// Always sets the texture box, and builds the mask only when size is under 4096.
        /// </summary>
        public void GetBounds(Rectangle r)
        {
            if (lines.Length > 0)
            {
                if (r.Width <= 0)                                                   // i originally tried modifying an already existing texture when a new polygon was created, and this was used to update the areas that needed to be updated, but since i made the grass textures seperate to the mask, this has become useless
                {
                    left = right = lines[0].start.X;
                    top = bottom = lines[0].start.Y;

                    foreach (Line l in lines)
                    {
                        if (l.GetType().Name == "StraightLine")
                        {
                            if (l.start.X < left)
                            {
                                left = l.start.X;
                            }
                            else if (l.start.X > right)
                            {
                                right = l.start.X;
                            }
                            if (l.start.Y > bottom)
                            {
                                bottom = l.start.Y;
                            }
                            else if (l.start.Y < top)
                            {
                                top = l.start.Y;
                            }
                        }
                        else
                        {
                            if (((Arc)l).Left() < left)
                            {
                                left = ((Arc)l).Left();
                            }
                            if (((Arc)l).Right() > right)
                            {
                                right = ((Arc)l).Right();
                            }
                            if (((Arc)l).Top() < top)
                            {
                                top = ((Arc)l).Top();
                            }
                            if (((Arc)l).Bottom() > bottom)
                            {
                                bottom = ((Arc)l).Bottom();
                            }
                        }
                    }

                    right = (int)(right + 0.5f);
                    left = (int)(left);
                    bottom = (int)(bottom + 0.5f);
                    top = (int)(top);
                    width = right - left + grassSize * 2;
                    size = Math.Max(right - left, bottom - top) + grassSize * 2;
                    pos.X = (left + right) / 2 - 1;
                    pos.Y = ((top - grassSize) + bottom) / 2;

                    tRight = right + grassSize;
                    tLeft = left - grassSize;
                    tTop = top - grassSize;
                    tBottom = bottom;
                    if (size < 4096)
                    {
                        alphaTex = CreateTex(gd, material.tex, Vector2.Zero);           // right now, the material of the polygon also stores the texture to use, but if i wanted different textures to do the same thing, you could change this line to contain a seperate parameter for texture
                    }
                }
            }
        }

        /// <summary>
        /// Uses the rounded box without grass padding.
        /// </summary>
        public Vector2 Size()                                               // return the dimensions of the poly
        {
            float height = bottom - top;
            float width = right - left;
            return new Vector2(width, height);
        }

        public override void InitialiseBody(World world)
        { 
            Vertices v = new Vertices();
            // Arcs are split into straight segments first, because only the start points are used
            // as vertices.
            Line[] l = RemoveArcs(lines);
            for (int i = 0; i < l.Length; i++)
            {
                // Vertices are in texture-local coordinates, measured from tLeft and tTop.
                v.Add(new Vector2(l[i].start.X - tLeft, l[i].start.Y - tTop));
            }
            // centroid holds the negated centroid, so translating by it centres the vertices on
            // the origin.
            Vector2 centroid = -v.GetCentroid();
            v.Translate(ref centroid);
            v = SimplifyTools.ReduceByDistance(v, 1f);
            // After merging points closer than 1 unit, fewer than three vertices cannot form a
            // shape, so no body is created.
            if (v.Count >= 3)
            {
                List<Vertices> vs = FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(v, TriangulationAlgorithm.Bayazit);
                Vector2 vL = new Vector2(ConvertUnits.ToSimUnits(1));
                foreach (Vertices v2 in vs)
                {
                    v2.Scale(ref vL);
                }
                Vector2 offset = Vector2.Zero;
                offset.X = (tRight - tLeft) / 2;
                offset.Y = (tBottom - tTop) / 2;
                // pos minus half the texture size is roughly the texture's top-left corner, and
                // subtracting the negated centroid adds the real one back, so the body sits at the
                // outline's centroid in world units. Example: pos (49, 20) and offset (70, 40)
                // give (-21, -20) before the centroid is added.
                Vector2 position = pos - (offset + centroid);
                body = BodyFactory.CreateCompoundPolygon(world, vs, 1f, ConvertUnits.ToSimUnits(position), BodyType.Dynamic);
                // Created as dynamic by the factory and then switched to static, so the terrain
                // does not move.
                body.BodyType = BodyType.Static;
                body.Restitution = material.elasticity;
                // The material's friction value is inverted. Example: 0.3 gives body friction 0.7.
                body.Friction = 1 - material.friction;
            }
        }

        /// <summary>
        /// Returns 0 when off screen, 1 when partly visible and 2 when fully visible. An unshared
        /// polygon tests its texture box against the screen at the current scroll. Example: a
        /// screen-space tLeft of -10 with tRight 200 overlaps the screen but sticks out on the
        /// left, so it returns 1.
        /// </summary>
        public override int IsOnScreen()                                    // check if an object is on screen
        {
            if (sharesTex < 0)
            {
                if (tLeft - ObjectHandler.scroll.X < Game1.scrW && tRight - ObjectHandler.scroll.X > 0 && tBottom - ObjectHandler.scroll.Y > 0 && tTop - ObjectHandler.scroll.Y < Game1.scrH)
                {
                    if (tLeft - ObjectHandler.scroll.X < 0 || tRight - ObjectHandler.scroll.X > Game1.scrW || tBottom - ObjectHandler.scroll.Y > Game1.scrH || tTop - ObjectHandler.scroll.Y < 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
                else
                {
                    return 0;
                }
            }

            bool isIn = false;
            bool isOut = false;

            // For other polygons, each arc is tested by the square around its whole circle, and
            // each straight line by its start point. A start point off screen whose line crosses a
            // screen edge returns 1 at once.
            foreach (Line l in lines)
            {
                if (l.GetType().Name.Equals("Arc"))
                {
                    Vector2 c = ((Arc)l).centre - ObjectHandler.scroll;
                    float rad = ((Arc)l).radius;
                    if (c.X + rad > 0 && c.Y + rad > 0 && c.X - rad < Game1.scrW && c.Y - rad < Game1.scrH)
                    {
                        isIn = true;
                    }
                    if (c.X - rad < 0 || c.Y - rad < 0 || c.X + rad > Game1.scrW || c.Y + rad > Game1.scrH)
                    {
                        isOut = true;
                    }
                }
                else
                {
                    Vector2 p = l.start - ObjectHandler.scroll;
                    if (p.X >= 0 && p.Y >= 0 && p.X <= Game1.scrW && p.Y <= Game1.scrH)
                    {
                        isIn = true;
                    }
                    else
                    {
                        Vector2 q = l.end - ObjectHandler.scroll;
                        if (p.X < 0 && q.X > 0 || p.X > Game1.scrW && q.X < Game1.scrW)
                        {
                            return 1;
                        }
                        else if (p.Y < 0 && q.Y > 0 || p.Y > Game1.scrH && q.Y < Game1.scrH)
                        {
                            return 1;
                        }
                        else
                        {
                            isOut = true;
                        }
                    }
                }
                // Partial visibility is reported as soon as one line is in and another is out.
                if (isIn == true)
                {
                    if (isOut == true)
                    {
                        return 1;
                    }
                }
            }
            // With no line outside, the outline is fully visible; an empty ring also lands here.
            if (isOut == false)
            {
                return 2;
            }
            return 0;
        }

        public bool InBounds(Vector2 v, float d)                        // checks if a point is within the poly's boundaries
        {
            // d widens the box by that amount on every side.
            if (v.X + d >= left && v.X - d <= right && v.Y + d >= top && v.Y - d <= bottom)
            {
                return true;
            }
            return false;
        }

        public bool InTexBounds(Vector2 v, float d)                     // checks if a point is within the poly's texture boundaries
        {
            // Same test against the grass-padded texture box.
            if (v.X + d >= tLeft && v.X - d <= tRight && v.Y + d >= tTop && v.Y - d <= tBottom)
            {
                return true;
            }
            return false;
        }

        public float ContainsDist(Vector2 p)                            // distance to the nearest edge to the right of the point, negative if the point is outside
        {
            // Casts a ray from p to just past right and counts edge crossings; an odd count means
            // inside. Horizontal straight edges are skipped, because a horizontal ray cannot cross
            // them cleanly. dist starts at width + 1, which GetMask reads as no edge found. A
            // point outside the box returns -1.
            bool isInside = false;
            float dist = width + 1;

            if (InBounds(p, 0))
            {
                StraightLine testLine = new StraightLine(p, new Vector2(right + 1, p.Y));
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].GetType().Name == "StraightLine")
                    {
                        if (lines[i].start.Y != lines[i].end.Y)
                        {
                            if (lines[i].passThrough(testLine) == 1)
                            {
                                isInside = !isInside;
                                // The crossing fraction is scaled by the ray's length. Example: p
                                // at x 40 with right 100 gives a ray 61 long, so a crossing at x
                                // 100 is 60 away.
                                float pt = lines[i].intersectPoint(testLine) * testLine.length;
                                if (pt < dist && pt >= 0)
                                {
                                    dist = pt;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An arc can report more than one crossing. Only a single crossing flips
                        // inside, but any crossing can set the nearest distance.
                        int pt = lines[i].passThrough(testLine);
                        if (pt > 0)
                        {
                            if (pt == 1)
                            {
                                isInside = !isInside;
                            }
                            float df = testLine.intersectPoint(lines[i]) * testLine.length;
                            if (df < dist && df >= 0)
                            {
                                dist = df;
                            }
                        }
                    }
                }
            }
            else
            {
                return -1;
            }
            if (isInside)
            {
                return dist;
            }
            else
            {
                return -dist;
            }
        }

        public bool Contains(Vector2 p)                                 // checks if a point is within the poly itself, returns true if so
        {
            // The same crossing-parity test as ContainsDist, without distances or a bounds check.
            // A point to the right of right crosses nothing and reads as outside.
            bool isInside = false;

            StraightLine testLine = new StraightLine(p, new Vector2(right + 1, p.Y));

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].GetType().Name == "StraightLine")
                {
                    if (lines[i].start.Y != lines[i].end.Y)
                    {
                        if (lines[i].passThrough(testLine) == 1)
                        {
                            isInside = !isInside;
                        }
                    }
                }
                else
                {
                    if (((Arc)lines[i]).passThrough(testLine) == 1)
                    {
                        isInside = !isInside;
                    }
                }
            }
            return isInside;
        }

        #region hacked Breakable methods

        public bool Same(GameObject g)
        {
            // The cast throws if g is not a Polygon. The match is exact and in order, so the same
            // ring started from a different line does not count as the same.
            Polygon p = (Polygon)g;

            if (p.lines.Length == lines.Length)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].start != p.lines[i].start)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Needs alphaTex set; takes width and size from its pixel dimensions.
        /// </summary>
        public override void SetupTex()
        {
            width = alphaTex.Width;
            size = Math.Max(alphaTex.Width, alphaTex.Height);
        }

        public bool intersects(Line l)                                          // checks if a polygon is intersecting with a line
        {
            foreach (Line p in lines)
            {
                // Returns at the first edge that l crosses.
                if (l.intersects(p))
                {
                    return true;
                }
            }
            return false;
        }

        public override void ClassDraw(Render3D r, Texture2D dot)
        {
            if (sharesTex < 0)
            {
                // Texture width in world units. Since CreateTex makes the mask tRight - tLeft
                // pixels wide, the scale f / alphaTex.Width is normally 1.
                float f = tRight - tLeft;

                if (finishedTex == null || finishedTex.IsDisposed)
                {
                    finishedTex = CreateTexture();
                }

                // The finished, grass and burn layers are queued in that order with the same pos,
                // scale and origin, so they stay lined up.
                r.AddTex(finishedTex, depth, pos, f / alphaTex.Width, col, alpha, rot, new Vector2(alphaTex.Width / 2, alphaTex.Height / 2));
                if (hasGrass)
                {
                    r.AddTex(grassTex, depth, pos, f / alphaTex.Width, col, alpha, rot, new Vector2(alphaTex.Width / 2, alphaTex.Height / 2));
                }
                if (burnTex != null)
                {
                    r.AddTex(burnTex, depth, pos, f / alphaTex.Width, col, alpha, rot, new Vector2(alphaTex.Width / 2, alphaTex.Height / 2));
                }
                // Only an unshared polygon with a shiny material registers with Game1.refl.
                if (material.shiny && sharesTex == -1 && alphaTex != null)
                {
                    Game1.refl.AddPoly(this);
                }
            }
        }

        Texture2D CreateTexture()
        {
            // Tiles the material's textures with no scroll offset.
            return DrawTex(gd, material.tex, Vector2.Zero);
        }
        #endregion
    }
}
