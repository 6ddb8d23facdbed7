/*
 * Splits a polygon that an explosion circle centred at pos has cut into, and returns the surviving
 * pieces as new polygons whose outlines follow original edges and then arcs of the circle.
 * FinishBlowUp relies on fields set beforehand. intersects and ordered hold crossing points as X,Y
 * with the crossed edge's index in Z, totalLines caps an outline's length, and LineChecked marks
 * edges already used. on chooses between carving a bite out of the outline and keeping only slices
 * cut off inside the circle. Pieces that are too small are dropped and reported through toosmall.
 */
using Microsoft.Xna.Framework;

namespace Explodimals
{
    class AlteredPoly
    {
        public int totalLines;
        public Vector2 startPoint;

        public Vector2 pos;
        public bool on;
        public bool toosmall;
        public Rectangle rect;

        /// <summary>
        /// Set when the next piece begins on an edge whose start lies inside the circle; it skips
        /// the inside-start walk, and the next crossing found on that edge is consumed instead of
        /// used.
        /// </summary>
        public bool doubleDip;
        /// <summary>
        /// Holds the same crossing points as intersects in another order; an arc runs from a
        /// crossing to the entry just before it here, and the first entry wraps to the last.
        /// </summary>
        public Vector3[] ordered;

        /// <summary>
        /// One flag per source edge, set once that edge has been copied into a piece; the next
        /// piece starts at the first unset flag.
        /// </summary>
        public bool[] LineChecked;

        /// <summary>
        /// Crossing points in the order they are scanned along the edges; Z is the index into
        /// p.lines of the edge the point lies on and is compared against lineIndex as a float.
        /// </summary>
        public Vector3[] intersects;

        public float explosionRadius;

        /// <summary>
        /// Returns the pieces, at most one per source edge in the on case; index is the texture
        /// index given to pieces after the first and is replaced with p.sharesTex when the first
        /// piece shares a texture.
        /// </summary>
        public Polygon[] FinishBlowUp(Polygon p, int index)
        {
            Polygon[] newBlowUp = new Polygon[p.lines.Length];

            Line[] newLine = new Line[totalLines + 1];
            int cnt = 0;
            int os = -1;
            int lastLineInBlownUpPoly = 0;
            int numBlownUp = 0;

            int prevIncrease;

            bool allOnBoundary = false;
            int lineIndex = 0;
            int resetIndices = 0;

            int verticesCounter = 0;

            if (on)
            {
                #region old single way
                // When both crossings are on one edge, that edge is split with an arc bridging the
                // gap: for edge 3 the output is edges 0-2, edge 3 up to ordered[0], the arc, edge
                // 3 from ordered[1], then edges 4 onward shifted up by two.
                if (intersects.Length == 2 && intersects[0].Z == intersects[1].Z)
                {
                    newLine = new Line[p.lines.Length + 2];
                    for (int i = 0; i < intersects[0].Z; i++)
                        newLine[i] = p.lines[i];
                    newLine[(int)intersects[0].Z] = p.lines[(int)intersects[0].Z].StopAt(v3tov2(ordered[0]));
                    newLine[(int)intersects[0].Z + 1] = new Arc(v3tov2(ordered[0]), v3tov2(ordered[1]), pos, true);
                    newLine[(int)intersects[0].Z + 2] = p.lines[(int)intersects[0].Z].StartAt(v3tov2(ordered[1]));
                    for (int i = (int)intersects[0].Z + 3; i < newLine.Length; i++)
                        newLine[i] = p.lines[i - 2];

                    Polygon fin = p.CopyPoly(newLine);
                    return new Polygon[] { fin };
                }
                #endregion
                // Each pass appends one trimmed edge, or an edge plus an arc, and counts them
                // against totalLines; when the outline closes it is emitted and a fresh one
                // begins.
                while (verticesCounter < totalLines)
                {
                    // start trying to create a new blown up poly,

                    prevIncrease = 0;

                    if (lineIndex >= p.lines.Length)
                        lineIndex -= p.lines.Length;

                    // Walks past edges whose start lies within the radius, with 0.05 slack on the
                    // squared distance, so a piece never starts inside the blast; startPoint moves
                    // along if the skipped edge was where it pointed.
                    if (!doubleDip && !allOnBoundary && resetIndices == 0)
                    {
                        // need to reset p1 to outside the blow up radius.
                        while ((p.lines[lineIndex].start - pos).LengthSquared() <= explosionRadius * explosionRadius + 0.05f)
                        {
                            lineIndex++;
                            if (p.lines[lineIndex - 1].start == startPoint)
                            {
                                if (lineIndex >= p.lines.Length)
                                    lineIndex -= p.lines.Length;
                                startPoint = p.lines[lineIndex].start;
                            }

                            if (lineIndex >= p.lines.Length)
                                lineIndex -= p.lines.Length;
                        }
                    }
                    int startIndex, stopIndex;
                    startIndex = -1;
                    stopIndex = -1;


                    // Searches crossings after the last arc's landing point (os) for one on the
                    // current edge; while doubleDip, allOnBoundary or resetIndices above one
                    // holds, a match is consumed instead, clearing the flags and counting
                    // resetIndices down so passed crossings are skipped.
                    for (int indexCount = os+1; indexCount < intersects.Length; indexCount++)
                    {
                        if (intersects[indexCount].Z == lineIndex)
                        {
                            if (!doubleDip && !allOnBoundary && resetIndices <= 1)
                            {
                                startIndex = indexCount;
                                break;
                            }
                            else
                            {
                                doubleDip = false;
                                allOnBoundary = false;

                                resetIndices--;
                            }
                        }
                    }

                    resetIndices = 0;

                    if (startIndex < 0) // if we cant find a start index..
                    {
                        // With no crossing the whole edge is kept, and only its start is moved
                        // onto the previous edge's end when they differ, so the outline stays
                        // joined.
                        if (lastLineInBlownUpPoly > 0)
                        {
                            if (p.lines[lineIndex].start !=
                                newLine[lastLineInBlownUpPoly - 1].end)
                                        // doesnt meet end of last on our new poly
                            {
                                // our new line has to start at that end.
                                newLine[lastLineInBlownUpPoly] = p.lines[lineIndex].StartAt(newLine[lastLineInBlownUpPoly - 1].end);
                            }
                            else
                            {
                                // its already meeting the last poly.. just put it in..
                                newLine[lastLineInBlownUpPoly] = p.lines[lineIndex];
                            }

                        }
                        else
                        {
                            // itll start immedietly...
                            newLine[lastLineInBlownUpPoly] = p.lines[lineIndex];
                        }

                        LineChecked[lineIndex] = true;

                        prevIncrease = 1;

                        // start from the next line for next poly.
                        lineIndex++;
                    }
                    else
                    {
                        // we have a direct path from here...

                        for (int p2Cnt = 0; p2Cnt < intersects.Length; p2Cnt++)
                        {
                            // stopIndex becomes the entry before this crossing in ordered, so a
                            // crossing at ordered[2] gives 1 and one at ordered[0] wraps to the
                            // last entry.
                            if (ordered[p2Cnt] == intersects[startIndex])
                            {
                                stopIndex = p2Cnt - 1;
                                break;
                            }
                        }
                        if (stopIndex < 0)
                            stopIndex += ordered.Length;

                        if (lastLineInBlownUpPoly > 0)
                        {
                            if (p.lines[lineIndex].start !=
                                            newLine[lastLineInBlownUpPoly - 1].end)
                                // doesnt meet end of last on our new poly
                            {
                                // our new line has to start at that end.
                                newLine[lastLineInBlownUpPoly] = p.lines[lineIndex].StartStopAt(
                                    newLine[lastLineInBlownUpPoly - 1].end,
                                    v3tov2(intersects[startIndex]));
                            }
                            else
                            {
                                // just needs to stop
                                newLine[lastLineInBlownUpPoly] =
                                    p.lines[lineIndex].StopAt(v3tov2(intersects[startIndex]));
                            }
                        }
                        else
                        {
                            // doesnt have to meet anything.
                            newLine[lastLineInBlownUpPoly] = p.lines[lineIndex].StopAt(v3tov2(intersects[startIndex]));
                        }

                        LineChecked[lineIndex] = true;


                        // The arc is added only while the outline has room for two more edges;
                        // otherwise prevIncrease stays 0 and nothing is counted this pass.
                        if (lastLineInBlownUpPoly + 2 <= totalLines)
                        {
                            // the bit roundy
                            newLine[lastLineInBlownUpPoly + 1] = new Arc(
                                v3tov2(intersects[startIndex]),
                                v3tov2(ordered[stopIndex]), pos, true);
                            prevIncrease = 2;
                        }

                        // Continues on the edge where the arc lands.
                        lineIndex = (int)ordered[stopIndex].Z;


                        // need to decide whether all the rest are on the line....

                        for (int ck = 0; ck < intersects.Length; ck++)
                        {
                            // resetIndices counts the crossings on the landing edge up to and
                            // including the landing point, in intersects order, so the next search
                            // passes over that many before choosing a start.
                            if (intersects[ck].Z == lineIndex)
                                resetIndices++;
                            if (intersects[ck] == ordered[stopIndex])
                                break;
                        }
                        for (int ij = 0; ij < intersects.Length; ij++)
                        {
                            // os ends at the last position of the landing point in intersects, so
                            // the next search starts after it.
                            if (intersects[ij] == ordered[stopIndex])
                                os = ij;
                        }

                    }
                    lastLineInBlownUpPoly += prevIncrease;
                    verticesCounter += prevIncrease;

                    // The piece is closed once its last end comes within 0.1 squared distance of
                    // its first start.
                    if ((newLine[lastLineInBlownUpPoly - 1].end -
                        newLine[0].start).LengthSquared() < 0.1)
                    {
                        // looped back on itself.

                        Line[] usedL = new Line[lastLineInBlownUpPoly];
                        for (int k = 0; k < usedL.Length; k++)
                            usedL[k] = newLine[k];

                        Polygon lastPoly = new Polygon(usedL, p.gd, p.material, false);

                        // A piece is kept only when Size() has squared length over 256, that is
                        // longer than 16: a 12 by 12 size gives 288 and is kept, while 10 by 10
                        // gives 200 and only sets toosmall.
                        if (lastPoly.Size().LengthSquared() > 256)
                        {
                            // The first kept piece copies p; if p has no shared texture its bounds
                            // come from rect, otherwise p.sharesTex becomes the index every later
                            // piece is built with.
                            if (numBlownUp == 0)
                            {
                                newBlowUp[numBlownUp] = p.CopyPoly(usedL);
                                
                                if (p.sharesTex < 0)
                                {
                                    newBlowUp[numBlownUp].GetBounds(rect);
                                }
                                else
                                {
                                    index = p.sharesTex;
                                }
                            }
                            else
                            {
                                newBlowUp[numBlownUp] = new Polygon(usedL, p.gd, p.material, index);
                                // need to use a new texture, with displaced co-ords..
                            }
                            numBlownUp++;
                        }
                        else
                        {
                            toosmall = true;
                        }

                        doubleDip = false;

                        lastLineInBlownUpPoly = 0;

                        if (cnt >= p.lines.Length)
                            cnt -= p.lines.Length;

                        // The next piece starts at the first edge not yet used, or at edge 0 if
                        // all are used.
                        lineIndex = 0;
                        // find the next line to start with.
                        for (int indexCount = 0; indexCount < LineChecked.Length; indexCount++)
                        {
                            if (LineChecked[indexCount] == false)
                            {
                                lineIndex = indexCount;
                                break;
                            }
                        }

                        // find out whether its gonna be a double dip

                        if ((p.lines[lineIndex].start - pos).LengthSquared() <
                            explosionRadius * explosionRadius)
                            
                            doubleDip = true;

                        // check is the edge before lineIndex, wrapping to the last; a gap over 0.1
                        // squared between its end and this start means the edge begins at a cut,
                        // so allOnBoundary is set.
                        int check = lineIndex - 1;
                        if (check < 0)
                            check = p.lines.Length - 1;

                        if ((p.lines[lineIndex].start - p.lines[check].end).LengthSquared() > 0.1)

                            allOnBoundary = true;

                        startPoint = p.lines[lineIndex].start;
                        // The new buffer has room for every edge plus one arc per crossing.
                        newLine = new Line[p.lines.Length + intersects.Length];
                        os = 0;

                    }
                }
            }
            else
            { // if the explosion radius is too big..

                // Crossings are taken in pairs, so 4 give 2 pieces and an odd last one is ignored.
                numBlownUp = intersects.Length / 2;

                newBlowUp = new Polygon[numBlownUp];

                // ok, each poly should lie between two intersections.

                int cnt2 = 0;

                for (int i1 = 1; i1 < intersects.Length; i1 += 2) // step through each interval.
                {
                    Line[] newLinelol = new Line[2];
                    // Each piece is the stretch between the two points along the edge holding the
                    // second crossing, closed by an arc about pos back to its start.
                    newLinelol[0] = p.lines[(int)intersects[i1].Z].StartStopAt(
                        v3tov2(intersects[i1 - 1]),
                        v3tov2(intersects[i1]));
                    newLinelol[1] = new Arc(newLinelol[0].end, newLinelol[0].start, pos, true);
                    newBlowUp[cnt2] = new Polygon(newLinelol, p.gd, p.material);
                    cnt2++;
                }
            }

            // Trims the array to the pieces actually produced.
            Polygon[] returnBlownUp = new Polygon[numBlownUp];
            for (int i = 0; i < numBlownUp; i++)
                returnBlownUp[i] = newBlowUp[i];

            return returnBlownUp;

        }

        /// <summary>
        /// Drops Z, which carries the edge index, and keeps the crossing's position.
        /// </summary>
        private Vector2 v3tov2(Vector3 v3)
        {
            return new Vector2(v3.X, v3.Y);
        }
    }
}
