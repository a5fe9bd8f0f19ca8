/*
 * Records a drawn gesture as a linked list of straight lines (angle and length), matches it
 * against configured templates, and builds strip meshes for either the drawing or named templates.
 * AddPointToSimbol and AddSliceToSimbol take the input and extend the last line while the
 * direction stays within accuracyAngle. FinalizeSymbol merges short lines and rescales, and
 * IdentifySymbol then matches by line count and per-line angle. SymbolObject reaches
 * GenerateSymbolMesh through the static instance, and IdentifyCast joins the ids shown in the
 * userSymbols slots with '+' for MagicManager lookup.
 */
using UnityEngine;

//===============================================================================
/// <summary>
/// Summary description for SymbolBase.
/// </summary>
public class SymbolBase : MonoBehaviour
{
    //-----------------------------------------------
    [System.Serializable]
    public class SymbolTemplate
    {
        /// <summary>
        /// Bit flags read by CompareWithTempate. cicled lets a match start at any drawn line and
        /// wrap around; reversed also accepts the template walked backward with each angle turned
        /// by 180 degrees.
        /// </summary>
        public enum eFlags
        {
            none = 0,
            cicled = 1,
            reversed = 2,
            cicled_reversed = reversed | cicled,
        }

        [System.Serializable]
        public class LineTemplate
        {
            /// <summary>
            /// Direction in degrees, compared with drawn angles within 30 degrees. When meshing, a
            /// negative value would be read by SideoffForJoint as a strip end.
            /// </summary>
            public float angle = 0.0f;
            /// <summary>
            /// Relative length that only sets mesh proportions; recognition ignores it.
            /// </summary>
            public int quantity = 0;
        }

        /// <summary>
        /// Matched exactly. Combined strings separate ids with '+', so an id containing that
        /// character would be split.
        /// </summary>
        public string id = "id";
        /// <summary>
        /// One entry per stroke line in drawing order; a drawing must have exactly this many lines
        /// to match.
        /// </summary>
        public LineTemplate[] lines = null;
        public eFlags flags = eFlags.none;
    }
     
    //-----------------------------------------------
    public enum eMagicCast
    {
        none = 0,
        smallHill,
        small,
    }

    //-----------------------------------------------
    // Singleton access
    private static SymbolBase _singleton = null;
    /// <summary>
    /// Set by Awake to the most recently awakened SymbolBase and null before then;
    /// SymbolObject.RecreateMesh relies on it.
    /// </summary>
    public static SymbolBase instance
    {
        get { return _singleton; }
    }

    //-----------------------------------------------
    public SymbolTemplate[] symbols = null;

    //=======================================
    // View settings
    public float lineMinLength = 10.0f;
    /// <summary>
    /// Distance from the centerline to each vertex row, so the stroke is twice this wide in mesh
    /// space, where a symbol is one unit tall.
    /// </summary>
    public float lineWidth = 0.1f;

    //=======================================
    // Drawing cache
    public class LinePrimitive
    {
        /// <summary>
        /// Comes from GameUtils.GetAngleFromDir or from the direction passed to AddSliceToSimbol.
        /// </summary>
        public float dirAngle = 0.0f;
        /// <summary>
        /// In input units until FinalizeSymbol rescales the list so that the shortest line is 1.
        /// </summary>
        public float length = 0.0f;
        /// <summary>
        /// Null ends the list; each append walks from curSymbolRoot to find the tail.
        /// </summary>
        public LinePrimitive next = null;
    }

    /// <summary>
    /// Head of the current gesture's line list; null means nothing is drawn.
    /// </summary>
    private LinePrimitive curSymbolRoot = null;
    /// <summary>
    /// Start point, in input coordinates, of the last line in the list. The first AddPointToSimbol
    /// call sets it, and it moves to a line's end when a new line begins.
    /// </summary>
    private Vector2 curSymbolLastLineBPos = Vector2.zero;
    public bool IsEmptySymbol
    {
        get { return (curSymbolRoot == null); }
    }

    /// <summary>
    /// Degrees. A direction strictly within plus or minus this of the last line extends that line
    /// instead of starting a new one; recognition uses its own fixed 30-degree tolerance.
    /// </summary>
    public float accuracyAngle = 10.0f;

    /// <summary>
    /// World x spacing between slot centers in ArrangeSymbols.
    /// </summary>
    public float symbolHorzInterval = 160;
    /// <summary>
    /// Display slots filled by ShowDrawingSymbol; IdentifyCast reads them in order up to the first
    /// inactive one.
    /// </summary>
    public SymbolObject[] userSymbols = null;

    //-----------------------------------------------
    void Awake()
    {
        _singleton = this;
    }

    //-----------------------------------------------
    void Update()
    {
    }

    //-----------------------------------------------
    SymbolTemplate GetSymbolTemplate(string symbolId)
    {
        // Linear search returning the first template with an equal id, or null; the symbols array
        // must be assigned.
        foreach (SymbolTemplate one in symbols)
        {
            if (one.id == symbolId)
                return one;
        }
        return null;
    }

    //-----------------------------------------------
    SymbolTemplate[] GetSymbolTemplateArray(string symbols)
    {
        string[] arr = symbols.Split("+".ToCharArray());
        if (arr == null || arr.Length == 0)
            return null;
        int count = arr.Length;
        SymbolTemplate[] lst = new SymbolTemplate[count];
        for (int i = 0; i < count; i++)
        {
            // An unknown id leaves a null entry instead of failing the whole list, and
            // GenerateSymbolMesh skips such entries.
            lst[i] = GetSymbolTemplate(arr[i]);
            if (lst[i] == null)
                Debug.LogWarning(Time.time + ": Warning! Symbols " + arr[i] + " not founded in base");
        }
        return lst;
    }

    //-----------------------------------------------
    public void GenerateSymbolMesh(Mesh refMesh, string symbolId)
    {
        // A null symbolId meshes the current drawing; otherwise symbolId names one or more
        // templates joined by '+', laid out left to right in one mesh. Every early return happens
        // before refMesh.Clear, so failures leave the mesh as it was.
        if (refMesh == null)
        {
            Debug.LogWarning(Time.time + ": Warning! Symbol " + symbolId + " cant build for null mesh");
            return;
        }

        // This local copy shadows the field for the rest of the method.
        LinePrimitive curSymbolRoot = this.curSymbolRoot; // cache this

        SymbolTemplate[] lstTemplates = null;
        if (symbolId == null)
        {
            if (curSymbolRoot == null)
            {
                Debug.LogWarning(Time.time + ": Warning! Curent drawing symbol is empty");
                return;
            }
        }
        else
        {
            lstTemplates = GetSymbolTemplateArray(symbolId);
            if (lstTemplates == null)
            {
                Debug.LogWarning(Time.time + ": Warning! Symbols " + symbolId + " not founded in base.");
                return;
            }
        }

        // Each symbol needs two vertices per joint (lines plus one) and three for the arrowhead,
        // which is 2n+5. It also needs six indices per line quad and three for the arrow triangle,
        // which is 6n+3. For 3 lines that gives 11 vertices and 21 indices, matching what
        // FillMeshDataForSymbol writes.
        int countLines = 0;
        int countVrx = 0;
        int countTgs = 0;
        if (symbolId == null)
        {
            for (LinePrimitive lp = curSymbolRoot; lp != null; lp = lp.next)
            {
                countLines++;
            }
            countVrx = countLines * 2 + 5;
            countTgs = countLines * 6 + 3;
        }
        else
        {
            // Null templates and templates without a lines array add nothing. An empty lines array
            // still reserves the arrowhead's 5 vertices and 3 indices.
            foreach (SymbolTemplate one in lstTemplates)
            {
                if (one == null)
                    continue;
                if (one.lines == null)
                    continue;
                int c = one.lines.Length;
                countVrx += c * 2 + 5;
                countTgs += c * 6 + 3;
                countLines += c;
            }
        }

        if (countLines == 0)
        {
            Debug.LogWarning(Time.time + ": Warning! Symbol " + symbolId + " have not lines.");
            return;
        }

        Vector3[] vrx = new Vector3[countVrx];
        Vector2[] uvs = new Vector2[countVrx];
        int[] tgs = new int[countTgs];

        int startVertex = 0;
        int startIndex = 0;
        // Running right edge of the symbols laid out so far.
        float xOffset = 0.0f;
        if (symbolId == null)
        {
            FillMeshDataForSymbol(vrx, uvs, tgs, curSymbolRoot, null, countLines, ref startVertex, ref startIndex, 0.0f);
        }
        else
        {
            foreach (SymbolTemplate one in lstTemplates)
            {
                if (one == null)
                    continue;
                // Adds a 0.25 gap before each symbol after the first one written.
                if (startVertex > 0)
                    xOffset += 0.25f; // interval between symbols
                // The returned value is this symbol's right edge, where the next symbol starts.
                xOffset = FillMeshDataForSymbol(vrx, uvs, tgs, null, one, one.lines.Length, ref startVertex, ref startIndex, xOffset);
            }
            // Shifts every vertex left by half the total width so the row is centered on x = 0.
            // For example, widths 1 and 0.5 give 1 + 0.25 + 0.5 = 1.75 and a shift of -0.875. The
            // drawing path needs no shift because FillMeshDataForSymbol centers it itself.
            xOffset = -0.5f * xOffset;
            for (int i = 0; i < countVrx; i++)
            {
                vrx[i].x += xOffset;
            }
        }

        // Clearing first drops the old triangles, so a vertex array of a new size does not clash
        // with the previous indices. Triangles are set last so they are checked against the new
        // vertices.
        refMesh.Clear();
        refMesh.vertices = vrx;
        refMesh.uv = uvs;
        refMesh.subMeshCount = 1;
        refMesh.triangles = tgs;
    }

    //-----------------------------------------------
    // Used together use LinePrimitive (as prev template) and SymbolTemplate (curent template)
    // xOffset - used for generate multiply symbol in one mesh
    float FillMeshDataForSymbol(Vector3[] vrx, Vector2[] uvs, int[] tgs, LinePrimitive lp, SymbolTemplate symb, int lineQuantity, ref int startVertex, ref int startIndex, float xOffset)
    {
        // Writes one symbol into the shared arrays from startVertex and startIndex, reading lines
        // from the list lp when symb is null, otherwise from symb. A first pass traces line
        // endpoints from the origin to get a bounding box. A second pass walks the joints,
        // emitting two vertices per joint, a quad per line and a closing arrowhead. Both ref
        // counters end past what was written, and the symbol's right edge is returned.
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;
        Vector2 offset = Vector2.zero;

        int i;
        LinePrimitive lpCur = lp;
        for (i = 0; i < lineQuantity; i++)
        {
            if (symb == null)
            {
                offset += GameUtils.DirForAngle(lpCur.dirAngle) * lpCur.length;
                lpCur = lpCur.next;
            }
            else
            {
                offset += GameUtils.DirForAngle(symb.lines[i].angle) * symb.lines[i].quantity;
            }

            if (min.x > offset.x)
                min.x = offset.x;
            if (min.y > offset.y)
                min.y = offset.y;
            if (max.x < offset.x)
                max.x = offset.x;
            if (max.y < offset.y)
                max.y = offset.y;
        }

        // Scales the symbol to one unit tall, and a flat symbol keeps scale 1. A scaled width
        // above 2 is shrunk to 2: lines right 6 then up 2 give a 6 by 2 box, scale 0.5 and width
        // 3, so scale becomes 1/3 and width 2.
        float yScale = max.y - min.y;
        float scale = 1.0f;
        if (yScale > 0)
            scale = 1.0f / yScale;
        float width = (max.x - min.x) * scale;
        if (width > 2.0f)
        {
            scale *= 2.0f / width;
            width = 2.0f;
        }

        // Places the start point so the box is centered on the origin. Templates instead put the
        // box's left edge at xOffset and stay vertically centered.
        offset = -(min + max) * 0.5f * scale;
        if (symb != null)
            offset.x = xOffset - min.x * scale;

        float tW = lineWidth;

        Vector2 curSideoff = Vector2.zero;
        Vector2 curDir = Vector2.zero;

        // -1 marks that no line precedes the first joint; curAngle uses the same marker after the
        // last line.
        float prevAngle = -1.0f;

        lpCur = lp;
        int curVertex = startVertex;
        int curIndex = startIndex;
        // Visits lineQuantity + 1 joints, where joint i sits between line i-1 and line i.
        for (i = 0; i <= lineQuantity; i++)
        {
            float curAngle = -1.0f;
            float curLength = 0.0f;
            if (i < lineQuantity)
            {
                if (symb == null)
                {
                    curAngle = lpCur.dirAngle;
                    curLength = lpCur.length;
                    lpCur = lpCur.next;
                }
                else
                {
                    curAngle = symb.lines[i].angle;
                    curLength = symb.lines[i].quantity;
                }
                curLength *= scale;
            }

            // Passing the previous offset lets SideoffForJoint keep the two vertex rows on
            // consistent sides. Multiplying by a positive tW leaves the sign of the cross product
            // it tests unchanged.
            curSideoff = SideoffForJoint(prevAngle, curAngle, curSideoff) * tW;

            vrx[curVertex] = offset + curSideoff;
            vrx[curVertex + 1] = offset - curSideoff;

            // u runs across the stroke (1 on the + row, 0 on the - row), and v alternates between
            // 0 and 1 from joint to joint.
            if ((i & 1) == 0)
            {
                uvs[curVertex] = Vector2.right;
                uvs[curVertex + 1] = Vector2.zero;
            }
            else
            {
                uvs[curVertex] = Vector2.one;
                uvs[curVertex + 1] = Vector2.up;
            }

            if (i < lineQuantity)
            {
                // Two triangles join this joint's vertex pair to the next joint's pair, which is
                // written two vertices later.
                tgs[curIndex++] = curVertex;
                tgs[curIndex++] = curVertex + 1;
                tgs[curIndex++] = curVertex + 2;
                tgs[curIndex++] = curVertex + 2;
                tgs[curIndex++] = curVertex + 1;
                tgs[curIndex++] = curVertex + 3;

                curDir = GameUtils.DirForAngle(curAngle);
                // The last line stops at 80% of its length, and the arrowhead is placed there.
                if (i == lineQuantity - 1)
                    offset += curDir * curLength * 0.8f;
                else
                    offset += curDir * curLength;
            }

            curVertex += 2;
            prevAngle = curAngle;
        }

        // The arrowhead has a base twice the stroke offset at the end joint and a tip 0.1 ahead
        // along the last direction, with u = 0.75 on all three vertices.
        vrx[curVertex] = offset + curSideoff * 2.0f;
        vrx[curVertex + 1] = offset + curDir * 0.1f;
        vrx[curVertex + 2] = offset - curSideoff * 2.0f;
        uvs[curVertex] = Vector2.right * 0.75f;
        uvs[curVertex + 1] = Vector2.right * 0.75f;
        uvs[curVertex + 2] = Vector2.right * 0.75f;

        tgs[curIndex++] = curVertex;
        tgs[curIndex++] = curVertex + 2;
        tgs[curIndex++] = curVertex + 1;

        startVertex = curVertex + 3;
        startIndex = curIndex;

        // The drawing path ignores this return value.
        return xOffset + width;
    }

    //-----------------------------------------------
    Vector2 SideoffForJoint(float ang1, float ang2, Vector2 prevSide)
    {
        // Returns the offset from the centerline to the + vertex row at a joint between lines at
        // ang1 and ang2, where a negative angle marks a strip end. At an end this is a unit
        // perpendicular. At an interior joint it points along the bisector of the two
        // perpendiculars and is lengthened so both lines keep their width.
        if (ang1 < 0)
        {
            return GameUtils.DirForAngle(ang2 + 90.0f);
        }
        // The perpendicular to the incoming line is flipped when its cross product with prevSide
        // is positive, so it stays on the side chosen at the previous joint.
        Vector2 curDir = GameUtils.DirForAngle(ang1);
        float ss = GameUtils.Vector2Cross(curDir, prevSide);
        Vector2 side = GameUtils.RotateClock90(curDir);
        if (ss > 0)
            side *= -1.0f;

        if (ang2 < 0)
            return side;

        //---------------------------
        Vector2 secLine = GameUtils.DirForAngle(ang2 + 90.0f);
        // The average of the two perpendiculars gives the miter direction. If side and the
        // outgoing perpendicular nearly cancel, the sum is under 0.1 long and the plain
        // perpendicular is used, which also covers a straight continuation.
        Vector2 side2 = (secLine + side) * 0.5f;

        if (side2.sqrMagnitude < 0.01f)
            return side;

        side2.Normalize();
        // Puts the miter on the same side of the incoming line as prevSide, like side.
        if (ss * GameUtils.Vector2Cross(curDir, side2) < 0)
            side2 *= -1;

        float cosSecSidesAngle = Vector2.Dot(side, side2);
        if (cosSecSidesAngle < 0)
            cosSecSidesAngle = -cosSecSidesAngle;

        // Dividing by the cosine between side and the miter keeps the stroke width; a 90-degree
        // turn gives a cosine of about 0.707 and an offset about 1.414 long.
        side2 *= (1.0f / cosSecSidesAngle);

        return side2;
    }

    //-----------------------------------------------
    public void AddPointToSimbol(Vector2 prevPos, Vector2 curPos)
    {
        // Extends the drawing by the pointer step from prevPos to curPos, and the first call
        // anchors the start at prevPos. If the step's direction is within accuracyAngle of the
        // last line, that line is redrawn from its start to curPos; otherwise a new line runs from
        // the last line's end to curPos.
        LinePrimitive lpLast = null;
        if (curSymbolRoot == null)
        {
            curSymbolLastLineBPos = prevPos;
        }
        else
        {
            lpLast = curSymbolRoot;
            while (lpLast.next != null)
            {
                lpLast = lpLast.next;
            }
        }

        Vector2 curDelta = curPos - curSymbolLastLineBPos;
        if (lpLast != null)
        {
            float curDirAngle = GameUtils.GetAngleFromDir(curPos - prevPos);
            float lastAngleOff = GameUtils.GetAngleDelta(curDirAngle, lpLast.dirAngle);
            if (lastAngleOff < accuracyAngle && lastAngleOff > -accuracyAngle)
            {
                // Using the whole delta from the line start makes the angle follow the overall
                // stroke, not just the last step.
                lpLast.dirAngle = GameUtils.GetAngleFromDir(curDelta);
                lpLast.length = curDelta.magnitude;
                return;
            }

            Vector2 prevSegPos = GameUtils.DirForAngle(lpLast.dirAngle);

            // Moves the start to the last line's end. For example, a line from (0,0) with length
            // 10 along the x axis, followed by an upward step to (10,5), starts a new line at
            // (10,0) with delta (0,5) and length 5.
            curSymbolLastLineBPos += prevSegPos * lpLast.length;
            curDelta = curPos - curSymbolLastLineBPos;
        }

        LinePrimitive newLine = new LinePrimitive();
        newLine.next = null;
        if (lpLast != null)
        {
            lpLast.next = newLine;
        }
        else
        {
            curSymbolRoot = newLine;
        }

        newLine.dirAngle = GameUtils.GetAngleFromDir(curDelta);
        newLine.length = curDelta.magnitude;
    }

    //-----------------------------------------------
    public void AddSliceToSimbol(Vector2 dir, float len)
    {
        // Appends a movement given as a direction and a length. A direction within accuracyAngle
        // of the last line only adds to that line's length and keeps its angle; otherwise a new
        // line is added. curSymbolLastLineBPos is not moved.
        LinePrimitive lpLast = curSymbolRoot;
        if (lpLast != null)
        {
            while (lpLast.next != null)
            {
                lpLast = lpLast.next;
            }
        }

        float curDirAngle = GameUtils.GetAngleFromDir(dir);

        bool isNewLine = true;

        if (lpLast != null)
        {
            float lastAngleOff = GameUtils.GetAngleDelta(curDirAngle, lpLast.dirAngle);
            if (lastAngleOff < accuracyAngle && lastAngleOff > -accuracyAngle)
                isNewLine = false;
        }

        if (!isNewLine)
        {
            lpLast.length += len;
            return;
        }

        LinePrimitive newLine = new LinePrimitive();
        newLine.dirAngle = curDirAngle;
        newLine.length = len;
        newLine.next = null;

        if (lpLast != null)
        {
            lpLast.next = newLine;
        }
        else
        {
            curSymbolRoot = newLine;
        }
    }

    //-----------------------------------------------
    public void ClearCurrentSymbol()
    {
        // Dropping the head discards the whole list. The stored start point is reset by the next
        // AddPointToSimbol call, which sees an empty list.
        curSymbolRoot = null;
    }

    //-----------------------------------------------
    public void FinalizeSymbol()
    {
        // Calculate average line length
        float averageLength = 0.0f;
        // Merges lines shorter than a quarter of the average into the lines after them, drops a
        // short last line, and divides all lengths by the shortest. For example, lengths 40, 10
        // and 50 average 33.3, none is below 8.3, and they become 4, 1 and 5. An empty list or one
        // with no total length is left unchanged.
        int linesQty = 0;
        LinePrimitive lp;
        for (lp = curSymbolRoot; lp != null; lp = lp.next)
        {
            averageLength += lp.length;
            linesQty++;
        }

        if (linesQty == 0 || averageLength <= 0)
            return;

        averageLength /= (float)linesQty;

        // Clamp lines to small lines
        float minLineLength = averageLength * 0.25f;
        lp = curSymbolRoot;
        while (lp != null)
        {
            if (lp.length < minLineLength)
            {
                // lp is not advanced after a merge, so the merged line is tested again and may
                // absorb several following lines.
                if (!JoinLineWithNext(lp))
                {
                    // last line - joining not possible
                    LinePrimitive rmLine = lp;
                    // Steps past the line before unlinking it.
                    lp = lp.next;
                    RemoveLine(rmLine);
                }
            }
            else
            {
                lp = lp.next;
            }
        }

        // Fit length to line min length
        float lineMinLength = 10000.0f;
        // This local shadows the lineMinLength field, which is not used here.
        for (lp = curSymbolRoot; lp != null; lp = lp.next)
        {
            if (lp.length < lineMinLength)
            {
                lineMinLength = lp.length;
            }
        }

        float invScale = 1.0f / lineMinLength; // always > 0, because this < than averageLength
        for (lp = curSymbolRoot; lp != null; lp = lp.next)
        {
            lp.length *= invScale;
        }
    }

    //-----------------------------------------------
    bool JoinLineWithNext(LinePrimitive line)
    {
        // Replaces line with the vector sum of itself and its successor, then unlinks the
        // successor; length 3 followed by a perpendicular length 4 becomes length 5. Returns false
        // and changes nothing when there is no successor.
        if (line == null)
            return false;

        if (line.next == null)
            return false;

        LinePrimitive lpNext = line.next;
        line.next = lpNext.next;

        Vector2 newVect = GameUtils.DirForAngle(line.dirAngle) * line.length +
            GameUtils.DirForAngle(lpNext.dirAngle) * lpNext.length;

        line.length = newVect.magnitude;
        line.dirAngle = GameUtils.GetAngleFromDir(newVect);

        return true;
    }

    //-----------------------------------------------
    void RemoveLine(LinePrimitive line)
    {
        // Finds the predecessor by walking from the head, then unlinks line; a line not in the
        // list changes nothing.
        LinePrimitive lpPrev = null;
        LinePrimitive lpCur = null;
        for (lpCur = curSymbolRoot; lpCur != null; lpCur = lpCur.next)
        {
            if (lpCur == line)
                break;
            lpPrev = lpCur;
        }

        if (lpCur != null)
        {
            if (lpPrev == null)
                curSymbolRoot = line.next;
            else
                lpPrev.next = line.next;
        }
    }

    //-----------------------------------------------
    public string IdentifySymbol()
    {
        // Scores are only 0 or 100, and a later template must score strictly higher, so the result
        // is the first matching template in array order, or null.
        string resSumbId = null;
        float resSymbPercentage = 0.0f;

        foreach (SymbolTemplate tSymb in symbols)
        {
            float curSymbPercentage = CompareWithTempate(tSymb);
            if (curSymbPercentage > resSymbPercentage)
            {
                resSumbId = tSymb.id;
                resSymbPercentage = curSymbPercentage;
            }
        }

        if (resSymbPercentage > 0)
            return resSumbId;

        return null;
    }

    //-----------------------------------------------
    float CompareWithTempate(SymbolTemplate tSymbol)
    {
        // Line counts must be equal, so an empty drawing never matches. Without cicled only the
        // head is tried as the starting line; with it every line is tried, and reversed adds a
        // backward comparison for each start.
        int c = 0;
        LinePrimitive lpCur = null;

        lpCur = curSymbolRoot;
        while (lpCur != null)
        {
            c++;
            lpCur = lpCur.next;
        }

        if (tSymbol.lines.Length != c)
            return 0;

        bool bRev = ((tSymbol.flags & SymbolTemplate.eFlags.reversed) != 0);

        bool bCic = ((tSymbol.flags & SymbolTemplate.eFlags.cicled) != 0);

        lpCur = curSymbolRoot;
        while (lpCur != null)
        {
            if (CompareLines(tSymbol, curSymbolRoot, lpCur, false))
                return 100.0f;

            if (bRev)
            {
                if (CompareLines(tSymbol, curSymbolRoot, lpCur, true))
                    return 100.0f;
            }

            if (bCic == false)
                break;

            lpCur = lpCur.next;
        }

        return 0.0f;
    }

    //-----------------------------------------------
    bool CompareLines(SymbolTemplate tSymbol, LinePrimitive rootLine, LinePrimitive lp, bool isReverse)
    {
        // Walks the drawn lines from lp, wrapping to rootLine, alongside the template lines. In
        // reverse it walks the template backward and adds 180 degrees, and it fails on any angle
        // off by more than 30 degrees. With equal counts this makes exactly one lap; for example,
        // reversed template angles 0 then 90 expect 270 then 180.
        if (tSymbol == null || rootLine == null || lp == null)
            return false;

        int lSymb = tSymbol.lines.Length;

        int iSymb = (!isReverse) ? 0 : (lSymb - 1);
        while (true)
        {
            float deltaAngle;
            if (isReverse)
                deltaAngle = GameUtils.GetAngleDelta(lp.dirAngle, tSymbol.lines[iSymb].angle + 180.0f);
            else
                deltaAngle = GameUtils.GetAngleDelta(lp.dirAngle, tSymbol.lines[iSymb].angle);

            if (deltaAngle > 30 || deltaAngle < -30)
                return false;

            lp = lp.next;
            if (lp == null)
                lp = rootLine;

            if (isReverse)
                iSymb--;
            else
                iSymb++;

            if (iSymb < 0 || iSymb >= lSymb)
                break;
        }

        return true;
    }

    //-----------------------------------------------
    public bool ShowDrawingSymbol(int symbolIndex, string symbolId, float showingTime)
    {
        // Puts symbolId into one slot, rebuilds its mesh and starts its fade-out after
        // showingTime. A null id shows the current drawing with blue at 0.2.
        if (userSymbols != null && symbolIndex >= 0 && symbolIndex < userSymbols.Length)
        {
            userSymbols[symbolIndex].symbolId = symbolId;
            userSymbols[symbolIndex].RecreateMesh();
            userSymbols[symbolIndex].StartFader(showingTime, false);
            Color col = Color.white;
            if (symbolId == null)
                col.b = 0.2f;
            userSymbols[symbolIndex].SetColor(col);


            // True when a recognized symbol fills the last slot; also true when the slot list or
            // index is unusable.
            return (symbolId != null && symbolIndex == userSymbols.Length - 1);
        }
        return true;
    }

    //-----------------------------------------------
    public void ArrangeSymbols(int nSymbolQuantity)
    {
        // Centers the first nSymbolQuantity slots, capped at the slot count, on x = 0, using slot
        // 0's y and z. For example, 3 slots at spacing 160 go to -160, 0 and 160. Later slots are
        // not moved.
        if (userSymbols == null || userSymbols.Length == 0)
            return;

        if (nSymbolQuantity > userSymbols.Length)
            nSymbolQuantity = userSymbols.Length;

        Vector3 pos = userSymbols[0].transform.position;
        pos.x = (1 - nSymbolQuantity) * symbolHorzInterval * 0.5f;
        for (int i = 0; i < nSymbolQuantity; i++)
        {
            userSymbols[i].transform.position = pos;
            pos.x += symbolHorzInterval;
        }
    }

    //-----------------------------------------------
    public MagicManager.eSpell IdentifyCast()
    {
        // Joins the ids of active slots in order, stopping at the first inactive one and skipping
        // null ids, into a string such as "a+b". With no ids the result is none. userSymbols must
        // be assigned.
        string str = string.Empty;
        for (int i = 0; i < userSymbols.Length; i++)
        {
            if (!userSymbols[i].gameObject.active)
                break;
            if (userSymbols[i].symbolId != null)
            {
                if (str.Length > 0)
                    str += '+';
                str += userSymbols[i].symbolId;
            }
        }
        if (str.Length == 0)
            return MagicManager.eSpell.none;

        return MagicManager.instance.FindMagic(str);
    }

    //-----------------------------------------------
    public void FadeSymbols(float showingTime)
    {
        // Restarts the fade-out timer on every active slot; inactive slots stay hidden.
        if (userSymbols != null)
        {
            for (int i = 0; i < userSymbols.Length; i++)
            {
                if (userSymbols[i].gameObject.active)
                {
                    userSymbols[i].StartFader(showingTime, false);
                }
            }
        }
    }

    //-----------------------------------------------
};
