/*
 * Orders every Sortable for drawing just before each camera culls, by writing an integer priority
 * onto it. Sortables with no sortWith become SortNodes. Overlapping pairs are found by splitting
 * their x/y bounds recursively, and each pair is linked by a two-way connection. Each connection
 * is given a direction from z position, a shared-shape priority or a shape-plane test. Cycles are
 * then cut and each node's ordering is derived from how many nodes reach it. Priorities are
 * finally handed out in that order, with dependents inheriting from their parent. All scratch
 * lists, node pools and counters are static, so one sort pass must finish before the next begins.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalleLio
{
    public static class Sorter
    {
        /// <summary>
        /// Set by the sortMode property; OnPreCull overwrites it whenever SceneSettings reports a
        /// mode.
        /// </summary>
        private static SortMode s_sortMode = SortMode.Default;
        /// <summary>
        /// Unit vector of about (0, -0.707, 0.707). The shape tests judge plane normals against it,
        /// so a normal with a non-positive dot faces away from this direction.
        /// </summary>
        private static Vector3 s_viewDir = new Vector3(0f, -1f, +1f).normalized;
        /// <summary>
        /// Unity runs this once when the runtime loads. From then on, every camera's pre-cull
        /// triggers a full sort, so several cameras mean several sorts per frame.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            Camera.onPreCull += OnPreCull;
        }
        /// <summary>
        /// Plain wrapper over s_sortMode; choosing _2d makes OnPreCull skip the graph build and
        /// keep each sortable's existing detail_ordering.
        /// </summary>
        public static SortMode sortMode
        {
            get
            {
                return s_sortMode;
            }
            set
            {
                s_sortMode = value;
            }
        }
        /// <summary>
        /// Scratch buffer holding b's vertices mapped into a's local space; it grows to fit the
        /// largest vertex count seen and is shared by every call.
        /// </summary>
        private static Vector3[] _Optimize_LowerSupportMax = new Vector3[2048];
        /// <summary>
        /// Separating-plane test of b against a's planes. For each plane it takes the smallest
        /// signed distance of any vertex of b, which is how far b lies wholly in front of that
        /// plane. It keeps the plane whose smallest distance is largest. Example: a plane with
        /// normal (0,0,1) and distance 0, with b's vertices at z 2 and 3, gives 2. A negative dist
        /// means b reaches behind every plane. With no planes on a, dist is 0 and normal is zero.
        /// </summary>
        public static void LowerSupportMax(Shape a, Shape b, out float dist, out Vector3 normal)
        {
            if (_Optimize_LowerSupportMax == null)
            {
                _Optimize_LowerSupportMax = new Vector3[2048];
            }
            Transform ra = a.transform;
            Transform rb = b.transform;
            // Maps b's local space to world and then into a's local space, so the plane equations
            // of a can be applied directly.
            Matrix4x4 m = ra.worldToLocalMatrix * rb.localToWorldMatrix;
            Vector3[] vb = b.verts;
            var counter = vb.Length;
            // Grows the buffer only; it is never shrunk afterwards.
            if(counter > _Optimize_LowerSupportMax.Length)
            {
                Debug.LogFormat("Increase size of Optimize_LowerSupportMax old = {0}, new = {1}", _Optimize_LowerSupportMax.Length, vb.Length);
                _Optimize_LowerSupportMax = new Vector3[counter];
            }
            for (int k = counter - 1; k >= 0; --k)
            {
                _Optimize_LowerSupportMax[k] = m.MultiplyPoint3x4(vb[k]);
            }
            // Starts at MinValue so the first plane always wins. If every plane is discarded by
            // the view test below, dist stays MinValue and normal stays zero.
            float maxDist = float.MinValue;
            Plane[] planesA = a.planes;
            Vector3 planeNormal = Vector3.zero;
            if (planesA == null)
            {
                dist = 0f;
                normal = Vector3.zero;
                return;
            }
            for (int i = planesA.Length - 1; i >= 0; --i)
            {
                float minDist = float.MaxValue;
                Vector3 minNormal = Vector3.zero;
                Plane p = planesA[i];
                Vector3 n = p.normal;
                float d = p.distance;
                for (int j = counter - 1; j >= 0; --j)
                {
                    // Signed distance of vertex j from plane i in a's local space; positive means
                    // on the side the normal points to.
                    float dist1 = Vector3.Dot(n, _Optimize_LowerSupportMax[j]) - d;
                    if (minDist > dist1)
                    {
                        minDist = dist1;
                        minNormal = n;
                    }
                }
                // Only a plane that fully separates b is checked against the view. One seen almost
                // edge-on (|dot| < 0.01, e.g. normal (1,0,0)) is forced to MinValue so it can
                // never be chosen.
                if (minDist >= 0f)
                {
                    // The view test uses the full matrix, which includes scale, while the returned
                    // normal below uses TransformDirection, which ignores scale.
                    Vector3 normWorld = ra.localToWorldMatrix.MultiplyVector(n);
                    float view = Mathf.Abs(Vector3.Dot(normWorld, s_viewDir));
                    if (view < 0.01f)
                    {
                        minDist = float.MinValue;
                    }
                }
                if (maxDist < minDist)
                {
                    maxDist = minDist;
                    planeNormal = minNormal;
                }
            }
            dist = maxDist;
            normal = ra.TransformDirection(planeNormal);
        }
        /// <summary>
        /// Runs the plane test both ways and trusts whichever shape is separated more clearly. The
        /// return is +1 or -1 and becomes the direction of the a→b connection. Ties go to b's
        /// result.
        /// </summary>
        public static int Compare(Shape a, Shape b)
        {
            float maxDistA;
            Vector3 normalA;
            LowerSupportMax(a, b, out maxDistA, out normalA);

            float maxDistB;
            Vector3 normalB;
            LowerSupportMax(b, a, out maxDistB, out normalB);
            if (maxDistA > maxDistB)
            {
                // A's plane wins. If its world normal faces away from the view direction, the
                // result is 1; otherwise it is -1.
                return Vector3.Dot(normalA, s_viewDir) <= 0f ? 1 : -1;
            }
            // B's plane is measured from b's side, so the sign mapping is flipped compared with
            // the branch above.
            return Vector3.Dot(normalB, s_viewDir) <= 0f ? -1 : 1;
        }
        /// <summary>
        /// Point-versus-shape version. It finds the plane the point lies farthest in front of and
        /// returns -1 if that normal faces away from the view direction, else 1. With no planes,
        /// the normal stays zero, the dot is 0 and the result is -1.
        /// </summary>
        public static int Compare(Vector3 pos, Shape shape)
        {
            // The planes are in the shape's local space, so the point is moved there first.
            Vector3 a = shape.transform.InverseTransformPoint(pos);
            float minDist = float.MinValue;
            Vector3 minNormal = Vector3.zero;
            for (int i = 0; i < shape.planes.Length; ++i)
            {
                Plane p = shape.planes[i];
                float dist = Vector3.Dot(p.normal, a) - p.distance;
                if (minDist < dist)
                {
                    minDist = dist;
                    minNormal = p.normal;
                }
            }
            // Builds the same vector as s_viewDir inline.
            return Vector3.Dot(minNormal, new Vector3(0f, -1f, +1f).normalized) <= 0f ? -1 : 1;
        }
        /// <summary>
        /// One full sort pass. The steps run in order: begin every sortable, split roots from
        /// dependents, order the dependents, build and solve the overlap graph (Default mode only),
        /// then assign priorities and end every sortable.
        /// </summary>
        private static void OnPreCull(Camera camera)
        {
            SortMode newGlobalSortMode;
            if (SceneSettings.TryGetSortMode(out newGlobalSortMode))
            {
                sortMode = newGlobalSortMode;
            }

            List<Sortable> allInstances = Sortable.allInstances;

            // detail_beginSort runs on every instance before any dependents list is filled below.
            foreach (Sortable r in allInstances)
            {
                r.detail_beginSort();
            }
            rootSortables.Clear();
            // A sortable whose sortWith is null is a root; every other sortable is appended to its
            // sortWith's dependents list, created on first use.
            foreach (Sortable r in allInstances)
            {
                if (r.sortWith == null)
                {
                    rootSortables.Add(r);
                }
                else
                {
                    if (r.sortWith.detail_dependents == null)
                    {
                        r.sortWith.detail_dependents = new List<Sortable>();
                    }
                    r.sortWith.detail_dependents.Add(r);
                }
            }
            // Dependents are ordered by ascending detail_ordering so that AssignDependentPriority
            // later walks them in that order.
            foreach (Sortable r in allInstances)
            {
                if (r.detail_dependents != null)
                {
                    r.detail_dependents.Sort((a, b) => a.detail_ordering < b.detail_ordering ? -1 : (a.detail_ordering > b.detail_ordering ? 1 : 0));
                }
            }
            // The same filter runs twice, once to size the array and once to fill it. nodes[i]
            // therefore follows the order of roots in allInstances.
            if (s_sortMode == SortMode.Default)
            {
                int counter = 0;
                foreach (Sortable r in allInstances)
                {
                    if (r.sortWith == null)
                    {
                        ++counter;
                    }
                }
                SortNode[] nodes = new SortNode[counter];
                int j = 0;
                foreach (Sortable r in allInstances)
                {
                    if (r.sortWith == null)
                    {
                        nodes[j] = GetSortNode(r);
                        ++j;
                    }
                }

                // nodeIndices holds 0..n-1 and is the top-level set that ConnectGraph splits.
                nodeIndices.Clear();
                Bounds outerBounds = nodes.Length > 0 ? nodes[0].bounds : default(Bounds);
                Vector3 vector3Max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                Vector3 vector3Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                // Only x and y are folded into the outer min/max; z keeps its initial extremes,
                // and ConnectGraph reads x and y only.
                for (int i = 0; i < nodes.Length; ++i)
                {
                    Vector3 boundMinPosition = nodes[i].bounds.min;
                    Vector3 boundMaxPosition = nodes[i].bounds.max;

                    SetMinMaxVector3(ref vector3Max, ref vector3Min, ref boundMaxPosition, ref boundMinPosition);

                    nodeIndices.Add(i);
                }
                outerBounds.SetMinMax(vector3Min, vector3Max);
                // Resets the per-pass cap on ConnectGraph calls.
                _ConnectGraphCount = 0;
                if (nodes.Length > 0)
                {
                    ConnectGraph(nodes, nodeIndices, outerBounds);
                }
                // DirectGraph must run after every connection exists, and cycle breaking must
                // follow it because it only follows connections whose direction is positive.
                DirectGraph(nodes);
                g_debug_breakCycles_numIterations = 0;
                g_debug_breakCycles_numCycles = 0;

                BreakAllCycles(nodes);
                // Writes detail_ordering onto each root sortable, which is then used by the sort
                // below.
                ApplyGraphOrdering(nodes);

                // Nodes go back to the pool together with their connection lists, so no node may
                // be used after this loop.
                for (int k = 0; k < nodes.Length; ++k)
                {
                    ReturnSortNode(nodes[k]);
                }
            }
            // Ascending detail_ordering. List.Sort is not stable, so the order among roots with
            // equal ordering is not fixed.
            rootSortables.Sort((a, b) => a.detail_ordering < b.detail_ordering ? -1 : (a.detail_ordering > b.detail_ordering ? 1 : 0));
            AssignSortablePriorities(rootSortables);
            foreach (Sortable r in allInstances)
            {
                r.detail_endSort();
            }
        }

        /// <summary>
        /// Reuses a pooled node when one is available; SetFromSortable refills every field,
        /// including a fresh connection list.
        /// </summary>
        private static SortNode GetSortNode(Sortable inSortable)
        {
            if (_Optimize_SortNode == null)
            {
                _Optimize_SortNode = new Queue<SortNode>();
            }
            if (_Optimize_SortNode.Count > 0)
            {
                SortNode inSortNode = _Optimize_SortNode.Dequeue();
                inSortNode.SetFromSortable(inSortable);
                return inSortNode;
            }
            else
            {
                return new SortNode(inSortable);
            }
        }

        private static void ReturnSortNode(SortNode toReturn)
        {
            if (_Optimize_SortNode == null)
            {
                _Optimize_SortNode = new Queue<SortNode>();
            }
            // The connection list is returned to its own pool first, and the node is then queued.
            // The node's stale list reference is replaced when SetFromSortable next runs.
            toReturn.ReturnList();
            _Optimize_SortNode.Enqueue(toReturn);
        }

        private static Queue<SortNode> _Optimize_SortNode = new Queue<SortNode>();

        #region Connection Graph

        /// <summary>
        /// Pool of index lists for the recursive split; lists come back cleared through
        /// ReturnListOfInt.
        /// </summary>
        private static List<int> GetListOfInt()
        {
            if (_OptimiseListOfInt == null)
            {
                _OptimiseListOfInt = new Queue<List<int>>();
            }
            if (_OptimiseListOfInt.Count > 0)
            {
                return _OptimiseListOfInt.Dequeue();
            }
            else
            {
                return new List<int>();
            }
        }

        private static void ReturnListOfInt(List<int> inListOfInt)
        {
            if (inListOfInt == null)
            {
                return;
            }
            if (_OptimiseListOfInt == null)
            {
                _OptimiseListOfInt = new Queue<List<int>>();
            }
            inListOfInt.Clear();
            _OptimiseListOfInt.Enqueue(inListOfInt);
        }

        /// <summary>
        /// Recursive spatial split over the nodes in nodeIndices. It splits on the wider of x or y
        /// at the bounds centre. Nodes wholly on one side are passed down to that side's recursive
        /// call. Nodes that straddle the split are tested for x/y overlap against every node of the
        /// current set, and each overlap adds a mirrored pair of connections.
        /// </summary>
        private static void ConnectGraph(SortNode[] nodes, List<int> nodeIndices, Bounds bounds)
        {
            // A set of one node has nothing to connect.
            if (nodeIndices.Count == 1)
            {
                return;
            }
            // Caps total calls per pass at ConnectGraphCount_Max (512). Once the cap is passed,
            // the remaining subsets get no connections.
            _ConnectGraphCount++;
            if(_ConnectGraphCount > ConnectGraphCount_Max)
            {
                return;
            }


            // Axis 0 is x and axis 1 is y. When the widths are equal, y is used.
            var i = bounds.size[0] > bounds.size[1] ? 0 : 1;
            var split = bounds.center[i];
            List<int> lesserBoundsNodeIndices = GetListOfInt();
            List<int> greaterBoundsNodeIndices = GetListOfInt();

            Bounds lesserOuterBounds = new Bounds();
            Bounds greaterOuterBounds = new Bounds();
            Vector3 lesserVector3Max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 lesserVector3Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 greaterVector3Max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 greaterVector3Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

            // Scratch flags marking which positions in nodeIndices straddle the split; the array
            // is reallocated when too small and otherwise cleared.
            if (nodeIndicesCaughtBySplit == null)
            {
                nodeIndicesCaughtBySplit = new bool[32];
            }
            if (nodeIndicesCaughtBySplit.Length < nodeIndices.Count)
            {
                nodeIndicesCaughtBySplit = new bool[nodeIndices.Count];
            }
            else
            {
                for (int reset = nodeIndicesCaughtBySplit.Length - 1; reset >= 0; --reset)
                {
                    nodeIndicesCaughtBySplit[reset] = false;
                }
            }

            for (int j = nodeIndices.Count - 1; j >= 0; --j)
            {
                SortNode n0 = nodes[nodeIndices[j]];
                // A node whose max equals the split counts as lesser; one whose min equals it
                // counts as greater. Example: split 5, bounds x [3,5] goes lesser, [5,8] goes
                // greater, [4,6] straddles.
                if (n0.bounds.max[i] <= split)
                {

                    if (lesserBoundsNodeIndices.Count == 0)
                    {
                        lesserOuterBounds = n0.bounds;
                    }
                    else
                    {
                        Vector3 boundMinPosition = n0.bounds.min;
                        Vector3 boundMaxPosition = n0.bounds.max;

                        SetMinMaxVector3(ref lesserVector3Max, ref lesserVector3Min, ref boundMaxPosition, ref boundMinPosition);
                    }

                    lesserBoundsNodeIndices.Add(nodeIndices[j]);
                }
                else if (n0.bounds.min[i] >= split)
                {
                    if (greaterBoundsNodeIndices.Count == 0)
                    {
                        greaterOuterBounds = n0.bounds;
                    }
                    else
                    {
                        Vector3 boundMinPosition = n0.bounds.min;
                        Vector3 boundMaxPosition = n0.bounds.max;

                        SetMinMaxVector3(ref greaterVector3Max, ref greaterVector3Min, ref boundMaxPosition, ref boundMinPosition);
                    }

                    greaterBoundsNodeIndices.Add(nodeIndices[j]);
                }
                else
                {
                    int n0Index = nodeIndices[j];
                    SortNode sn0 = nodes[n0Index];
                    // Marking j before the inner loop makes the k <= j test skip the node itself.
                    nodeIndicesCaughtBySplit[j] = true;



                    Vector3 boundMinPosition = sn0.bounds.min;
                    Vector3 boundMaxPosition = sn0.bounds.max;

                    for (int k = 0; k < nodeIndices.Count; ++k)
                    {
                        if (k <= j && nodeIndicesCaughtBySplit[k])
                        {
                            continue;
                        }
                        int n1Index = nodeIndices[k];
                        SortNode sn1 = nodes[n1Index];
                        Vector3 boundMinPositionSn1 = sn1.bounds.min;
                        Vector3 boundMaxPositionSn1 = sn1.bounds.max;

                        // Overlap test on x and y only; touching edges count as overlapping.
                        bool isIntersect = IsIntersect(ref boundMaxPosition, ref boundMinPosition, ref boundMaxPositionSn1, ref boundMinPositionSn1);

                        if (isIntersect)
                        {
                            SortNode.Connection newConnection0;
                            SortNode.Connection newConnection1;
                            newConnection0 = new SortNode.Connection();
                            newConnection1 = new SortNode.Connection();

                            newConnection0.toNodeIndex = n1Index;
                            // Recorded before the Add calls, these counts are exactly the slots
                            // the mirrored connections will occupy. This lets DirectGraph find and
                            // update the partner entry.
                            newConnection0.connectionIndexInToNode = sn1.connections.Count;
                            newConnection1.toNodeIndex = n0Index;
                            newConnection1.connectionIndexInToNode = sn0.connections.Count;
                            sn0.connections.Add(newConnection0);
                            sn1.connections.Add(newConnection1);
                        }
                    }
                }
            }

            // Child bounds are rebuilt from the folded min/max vectors before recursing.
            lesserOuterBounds.SetMinMax(lesserVector3Min, lesserVector3Max);
            greaterOuterBounds.SetMinMax(greaterVector3Min, greaterVector3Max);

            if (lesserBoundsNodeIndices.Count > 0)
            {
                ConnectGraph(nodes, lesserBoundsNodeIndices, lesserOuterBounds);
            }
            if (greaterBoundsNodeIndices.Count > 0)
            {
                ConnectGraph(nodes, greaterBoundsNodeIndices, greaterOuterBounds);
            }

            // Child lists are returned only after both recursive calls have finished with them.
            ReturnListOfInt(lesserBoundsNodeIndices);
            ReturnListOfInt(greaterBoundsNodeIndices);
        }

        private static int _ConnectGraphCount = 0;
        private static int ConnectGraphCount_Max = 512;

        private static Queue<List<int>> _OptimiseListOfInt = new Queue<List<int>>();

        /// <summary>
        /// Shared across recursion levels; each level finishes using it before it recurses.
        /// </summary>
        private static bool[] nodeIndicesCaughtBySplit = new bool[32];

        #endregion // Connection Graph

        /// <summary>
        /// Root sortables of the current pass, rebuilt in each OnPreCull.
        /// </summary>
        private static List<Sortable> rootSortables = new List<Sortable>();
        private static List<int> nodeIndices = new List<int>();

        /// <summary>
        /// Gives each undirected connection a direction of +1 or -1 and writes the opposite value
        /// into its mirror. dir &gt; 0 on n0→n1 means n1 is counted after n0 by ApplyGraphOrdering.
        /// </summary>
        private static void DirectGraph(SortNode[] nodes)
        {
            foreach (SortNode n0 in nodes)
            {
                for (int j = 0; j < n0.connections.Count; ++j)
                {
                    SortNode.Connection c0 = n0.connections[j];
                    SortNode n1 = nodes[c0.toNodeIndex];
                    SortNode.Connection c1 = n1.connections[c0.connectionIndexInToNode];
                    // A mirror already set from the other side is non-zero and is skipped.
                    if (c0.dir == 0)
                    {
                        if (n0.fastZSort && n1.fastZSort)
                        {
                            // Larger or equal z gives +1. Example: z 5 against z 3 gives n0→n1 =
                            // +1, and the mirror gets -1.
                            c0.dir = n0.pos.z >= n1.pos.z ? 1 : -1;
                        }
                        else if (n0.sortShape && n0.sortShape == n1.sortShape)
                        {
                            // Within one shape, the lower or equal sameShapePriority gives +1.
                            c0.dir = n0.sameShapePriority <= n1.sameShapePriority ? 1 : -1;
                        }
                        else if (n0.sortShape == null)
                        {
                            if (n1.sortShape == null)
                            {
                                c0.dir = n0.pos.z >= n1.pos.z ? 1 : -1;
                            }
                            else
                            {
                                // n0 has no shape, so its position is tested against n1's shape.
                                c0.dir = Compare(n0.pos, n1.sortShape);
                            }
                        }
                        else if (n1.sortShape == null)
                        {
                            // Roles are swapped for the test, so the result is negated to stay in
                            // the n0→n1 sense.
                            c0.dir = -Compare(n1.pos, n0.sortShape);
                        }
                        else
                        {
                            c0.dir = Compare(n0.sortShape, n1.sortShape);
                        }
                        // Connection is a struct, so the modified copies must be written back into
                        // both lists.
                        n0.connections[j] = c0;
                        c1.dir = -c0.dir;
                        n1.connections[c0.connectionIndexInToNode] = c1;
                    }
                }
            }
        }
        /// <summary>
        /// Sets dir to 0 on every connection from fromIndex to toIndex, removing it from all
        /// direction-following passes.
        /// </summary>
        private static void BreakConnection(SortNode[] nodes, int fromIndex, int toIndex)
        {
            SortNode n0 = nodes[fromIndex];
            for (int j = 0; j < n0.connections.Count; ++j)
            {
                SortNode.Connection c0 = n0.connections[j];
                if (c0.toNodeIndex == toIndex)
                {
                    c0.dir = 0;
                    n0.connections[j] = c0;
                }
            }
        }
        /// <summary>
        /// Counters reset in each OnPreCull and only incremented by the cycle code.
        /// </summary>
        private static int g_debug_breakCycles_numIterations = 0;
        private static int g_debug_breakCycles_numCycles = 0;

        /// <summary>
        /// Depth-first walk along dir &gt; 0 connections. A node met again while still flagged on
        /// the current path closes a cycle, and path keeps the walk with the repeated node at its
        /// end.
        /// </summary>
        private static bool BreakCycles_recursive_OLD(SortNode[] nodes, int nodeIndex, bool[] visitedFlags, List<int> path)
        {
            ++g_debug_breakCycles_numIterations;
            path.Add(nodeIndex);
            if (visitedFlags[nodeIndex])
            {
                return true;
            }
            visitedFlags[nodeIndex] = true;
            SortNode n0 = nodes[nodeIndex];
            for (int j = 0; j < n0.connections.Count; ++j)
            {
                SortNode.Connection c0 = n0.connections[j];
                if (c0.dir > 0)
                {
                    if (BreakCycles_recursive_OLD(nodes, c0.toNodeIndex, visitedFlags, path))
                    {
                        return true;
                    }
                }
            }
            visitedFlags[nodeIndex] = false;
            path.RemoveAt(path.Count - 1);
            return false;
        }
        /// <summary>
        /// Restarts a full scan after each cycle is cut, clearing the flags before every start
        /// node, until one scan finds no cycle.
        /// </summary>
        private static void BreakAllCycles_OLD(SortNode[] nodes)
        {
            bool[] visitedFlags = new bool[nodes.Length];
            path.Clear();
            bool foundCycle = false;
            while (true)
            {
                foundCycle = false;
                for (int i = 0; i < nodes.Length; ++i)
                {
                    SortNode n0 = nodes[i];
                    System.Array.Clear(visitedFlags, 0, visitedFlags.Length);
                    path.Clear();
                    if (BreakCycles_recursive_OLD(nodes, i, visitedFlags, path))
                    {
                        cyclePath.Clear();
                        cyclePath.Insert(0, path[path.Count - 1]);
                        for (int j = path.Count - 2; j >= 0 && path[j] != path[path.Count - 1]; j--)
                        {
                            cyclePath.Insert(0, path[j]);
                        }
                        int worstFrom = 0;
                        int worstTo = 0;
                        int worstScore = int.MaxValue;
                        for (int j = 0; j < cyclePath.Count; ++j)
                        {
                            int from0 = cyclePath[j];
                            int to0 = cyclePath[(j + 1) % cyclePath.Count];
                            int score = Mathf.Max(nodes[from0].cycleAuthority, nodes[to0].cycleAuthority);
                            if (worstScore > score)
                            {
                                worstScore = score;
                                worstFrom = from0;
                                worstTo = to0;
                            }
                        }
                        BreakConnection(nodes, worstFrom, worstTo);
                        BreakConnection(nodes, worstTo, worstFrom);
                        foundCycle = true;
                        g_debug_breakCycles_numCycles++;
                        break;
                    }
                }
                if (foundCycle == false)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Depth-first search along directed connections; returns true when a cycle is found,
        /// leaving the walked nodes in path.
        /// </summary>
        private static bool BreakCycles_dfs(SortNode[] nodes, int nodeIndex, bool[] visitedFlags, bool[] groupFlags, List<int> path)
        {
            ++g_debug_breakCycles_numIterations;
            path.Add(nodeIndex);
            // visitedFlags marks nodes on the current path only; it is cleared on backtrack, so
            // meeting a flagged node means a cycle.
            if (visitedFlags[nodeIndex])
            {
                return true;
            }

            visitedFlags[nodeIndex] = true;
            SortNode n0 = nodes[nodeIndex];
            for (int j = 0; j < n0.connections.Count; ++j)
            {
                SortNode.Connection c0 = n0.connections[j];
                if (c0.dir > 0)
                {
                    // groupFlags marks nodes whose whole reachable set was explored without a
                    // cycle, so they are not walked again.
                    if (groupFlags[c0.toNodeIndex])
                    {
                        continue;
                    }
                    if (BreakCycles_dfs(nodes, c0.toNodeIndex, visitedFlags, groupFlags, path))
                    {
                        return true;
                    }
                    groupFlags[c0.toNodeIndex] = true;
                }
            }
            visitedFlags[nodeIndex] = false;
            path.RemoveAt(path.Count - 1);
            return false;
        }
        /// <summary>
        /// Repeatedly finds a cycle, cuts its weakest link and rescans from node 0. Every cut
        /// clears at least one positive connection, so the loop ends once no cycle remains.
        /// </summary>
        private static void BreakAllCycles(SortNode[] nodes)
        {
            bool[] visitedFlags = new bool[nodes.Length];
            // After a cycle is found, visitedFlags is left partly set, so both arrays are cleared
            // before the rescan.
            bool[] groupFlags = new bool[nodes.Length];
            path.Clear();
            bool foundCycle = false;
            while (true)
            {
                foundCycle = false;
                for (int i = 0; i < nodes.Length; ++i)
                {
                    // Nodes already proven cycle-free are not used as start points.
                    if (groupFlags[i])
                    {
                        continue;
                    }
                    SortNode n0 = nodes[i];
                    path.Clear();
                    if (BreakCycles_dfs(nodes, i, visitedFlags, groupFlags, path))
                    {
                        cyclePath.Clear();
                        // Takes the cycle from the tail of path back to the earlier copy of the
                        // repeated node. Example: path [0,3,5,7,3] gives cyclePath [5,7,3],
                        // meaning edges 5→7, 7→3 and 3→5.
                        cyclePath.Insert(0, path[path.Count - 1]);
                        for (int j = path.Count - 2; j >= 0 && path[j] != path[path.Count - 1]; j--)
                        {
                            cyclePath.Insert(0, path[j]);
                        }
                        int worstFrom = 0;
                        int worstTo = 0;
                        int worstScore = int.MaxValue;
                        for (int j = 0; j < cyclePath.Count; ++j)
                        {
                            int from0 = cyclePath[j];
                            int to0 = cyclePath[(j + 1) % cyclePath.Count];
                            // An edge scores the larger cycleAuthority of its two ends. The lowest
                            // score is cut, and on ties the first such edge in cyclePath wins.
                            int score = Mathf.Max(nodes[from0].cycleAuthority, nodes[to0].cycleAuthority);
                            if (worstScore > score)
                            {
                                worstScore = score;
                                worstFrom = from0;
                                worstTo = to0;
                            }
                        }
                        // Both directions are cleared so the pair no longer constrains ordering
                        // either way.
                        BreakConnection(nodes, worstFrom, worstTo);
                        BreakConnection(nodes, worstTo, worstFrom);
                        foundCycle = true;
                        System.Array.Clear(visitedFlags, 0, visitedFlags.Length);
                        System.Array.Clear(groupFlags, 0, groupFlags.Length);
                        g_debug_breakCycles_numCycles++;
                        break;
                    }
                }
                if (foundCycle == false)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Scratch lists shared by the cycle routines.
        /// </summary>
        private static List<int> path = new List<int>();
        private static List<int> cyclePath = new List<int>();
        /// <summary>
        /// Adds 1 to every node reachable from the start node along dir &gt; 0 connections.
        /// visitedFlags keeps each node counted once per start.
        /// </summary>
        private static void ApplyGraphOrdering_recursive(SortNode[] nodes, int baseNodeIndex, int nodeIndex, bool[] visitedFlags, int[] nodePriorities)
        {
            SortNode n0 = nodes[nodeIndex];
            nodePriorities[nodeIndex]++;
            visitedFlags[nodeIndex] = true;
            for (int j = 0; j < n0.connections.Count; ++j)
            {
                SortNode.Connection c0 = n0.connections[j];
                if (c0.dir > 0)
                {
                    if (visitedFlags[c0.toNodeIndex] == false)
                    {
                        ApplyGraphOrdering_recursive(nodes, baseNodeIndex, c0.toNodeIndex, visitedFlags, nodePriorities);
                    }
                }
            }
        }
        /// <summary>
        /// A node's priority is the number of nodes that can reach it. Example: chain A→B→C gives A
        /// 0, B 1, C 2, stored as detail_ordering 0, 100, 200.
        /// </summary>
        private static void ApplyGraphOrdering(SortNode[] nodes)
        {
            bool[] visitedFlags = new bool[nodes.Length];
            int[] nodePriorities = new int[nodes.Length];
            for (int i = 0; i < nodes.Length; ++i)
            {
                SortNode n0 = nodes[i];
                // Flags are cleared per start node, so each start can add at most 1 to any node.
                System.Array.Clear(visitedFlags, 0, visitedFlags.Length);
                for (int j = 0; j < n0.connections.Count; ++j)
                {
                    SortNode.Connection c0 = n0.connections[j];
                    if (c0.dir > 0)
                    {
                        if (visitedFlags[c0.toNodeIndex] == false)
                        {
                            ApplyGraphOrdering_recursive(nodes, i, c0.toNodeIndex, visitedFlags, nodePriorities);
                        }
                    }
                }
            }
            for (int i = 0; i < nodes.Length; ++i)
            {
                nodes[i].sortable.detail_ordering = nodePriorities[i] * 100;
            }
        }

        /// <summary>
        /// Gives a root the running priority, or forceSortPriority when forceSort is set, and
        /// advances the running value by 20 either way. Dependents are then assigned relative to
        /// the root's actual priority.
        /// </summary>
        private static int AssignSortablePriorities_recursive(Sortable sortable, int priority)
        {
            if (sortable.detail_dependents == null)
            {
                sortable.priority = sortable.forceSort ? sortable.forceSortPriority : priority;
                priority += 20;
                return priority;
            }
            sortable.priority = sortable.forceSort ? sortable.forceSortPriority : priority;
            priority += 20;
            foreach (Sortable r in sortable.detail_dependents)
            {
                // Dependents build on the root's final priority, so under forceSort they follow
                // forceSortPriority.
                AssignDependentPriority(r, sortable.priority);
            }
            return priority;
        }
        private static void AssignDependentPriority(Sortable sortable, int priority)
        {
            // Each level adds its own sortWithPriority. Example: parent 20, child offset 5 gives
            // 25, and a grandchild offset 3 gives 28.
            sortable.priority = priority + sortable.sortWithPriority;
            if (sortable.detail_dependents == null)
            {
                return;
            }
            foreach (Sortable r in sortable.detail_dependents)
            {
                AssignDependentPriority(r, sortable.priority);
            }
        }
        /// <summary>
        /// Hands out 0, 20, 40 … in list order, then clamps roots that carry a _DoNotSortAboveThis
        /// sprite. Returns the next unused running value.
        /// </summary>
        private static int AssignSortablePriorities(List<Sortable> sortables)
        {
            int counter = 0;
            for (int i = 0; i < sortables.Count; ++i)
            {
                counter = AssignSortablePriorities_recursive(sortables[i], counter);
            }

            // Runs after every priority is assigned, so the target's priority is already final
            // apart from its own clamp.
            for (int i = 0; i < sortables.Count; ++i)
            {
                Sortable sortable = sortables[i];
                SpriteComponent _SpriteComponent = sortable._SpriteComponent;
                if (_SpriteComponent != null)
                {
                    SpriteComponent _SpriteDoNotSortAboveThis = _SpriteComponent._DoNotSortAboveThis;
                    if (_SpriteDoNotSortAboveThis != null)
                    {
                        Sortable sortableTarget = _SpriteDoNotSortAboveThis.m_sortable;
                        if (sortableTarget != null)
                        {
                            Vector3 boundMinPosition = sortable._SpriteComponent._bound.min;
                            Vector3 boundMaxPosition = sortable._SpriteComponent._bound.max;

                            Vector3 boundMinPositionSn1 = _SpriteDoNotSortAboveThis._bound.min;
                            Vector3 boundMaxPositionSn1 = _SpriteDoNotSortAboveThis._bound.max;

                            bool isIntersect = IsIntersect(ref boundMaxPosition, ref boundMinPosition, ref boundMaxPositionSn1, ref boundMinPositionSn1);

                            // Only when the two sprite bounds overlap in x/y and the sortable is
                            // at or above the target. Example: target 40 and sortable 60 give 38.
                            if (isIntersect && sortable.priority >= sortableTarget.priority)
                            {
                                sortable.priority = sortableTarget.priority - 2;
                            }
                        }
                    }
                }
            }

            return counter;
        }

        /// <summary>
        /// Widens the running min/max by one box's corners, on x and y only.
        /// </summary>
        private static void SetMinMaxVector3(ref Vector3 vector3Max, ref Vector3 vector3Min, ref Vector3 currMax, ref Vector3 currMin)
        {
            if (vector3Min.x > currMin.x)
            {
                vector3Min.x = currMin.x;
            }
            if (vector3Min.y > currMin.y)
            {
                vector3Min.y = currMin.y;
            }
            if (vector3Max.x < currMax.x)
            {
                vector3Max.x = currMax.x;
            }
            if (vector3Max.y < currMax.y)
            {
                vector3Max.y = currMax.y;
            }
        }

        /// <summary>
        /// Closed-interval overlap on x and y; z is ignored. Example: x [0,2] and x [2,4] overlap.
        /// </summary>
        public static bool IsIntersect(ref Vector3 vector3MaxA, ref Vector3 vector3MinA, ref Vector3 vector3MaxB, ref Vector3 vector3MinB)
        {
            return vector3MinA.x <= vector3MaxB.x && vector3MaxA.x >= vector3MinB.x && vector3MaxA.y >= vector3MinB.y && vector3MinA.y <= vector3MaxB.y;
        }

        /// <summary>
        /// Per-pass snapshot of one root sortable's sort data, plus its list of connections to
        /// other nodes by array index.
        /// </summary>
        private class SortNode
        {
            private Sortable m_sortable;

            public Vector3 pos; // world pos
            public Bounds bounds;
            public Shape sortShape; // null = use pos
            public int sameShapePriority;
            public int cycleAuthority;
            public bool fastZSort;
            /// <summary>
            /// Pooled list; it is handed back in ReturnList and replaced in SetFromSortable.
            /// </summary>
            public List<Connection> connections;
            public SortNode() {
                connections = GetListConnetion();
            }
            public SortNode(Sortable sortable)
            {
                connections = GetListConnetion();
                Sortable.NodeProperties np = sortable.calcNodeProperties();
                m_sortable = sortable;
                pos = np.worldPos;
                bounds = np.worldBounds;
                sortShape = np.sortShape;
                sameShapePriority = np.sameShapePriority;
                cycleAuthority = np.cycleAuthority;
                fastZSort = np.fastZSort;
            }
            /// <summary>
            /// Same as the constructor, but for a pooled node. It also takes a fresh connection
            /// list because ReturnList gave the previous one to the pool.
            /// </summary>
            public void SetFromSortable(Sortable sortable)
            {
                connections = GetListConnetion();
                Sortable.NodeProperties np = sortable.calcNodeProperties();
                m_sortable = sortable;
                pos = np.worldPos;
                bounds = np.worldBounds;
                sortShape = np.sortShape;
                sameShapePriority = np.sameShapePriority;
                cycleAuthority = np.cycleAuthority;
                fastZSort = np.fastZSort;
            }
            public Sortable sortable
            {
                get
                {
                    return m_sortable;
                }
            }
            public string debug_name
            {
                get
                {
                    return m_sortable.debug_name;
                }
            }
            /// <summary>
            /// Pool shared by all nodes; lists are cleared on return and new ones start with
            /// capacity 64.
            /// </summary>
            private static Queue<List<Connection>> _QueueListOfConnection = null;
            public void ReturnList()
            {
                ReturnListConnection(connections);
            }
            private static List<Connection> GetListConnetion()
            {
                if (_QueueListOfConnection == null)
                {
                    _QueueListOfConnection = new Queue<List<Connection>>();
                }
                if (_QueueListOfConnection.Count > 0)
                {
                    return _QueueListOfConnection.Dequeue();
                }
                else
                {
                    return new List<Connection>(64);
                }
            }

            private static void ReturnListConnection(List<Connection> inListConnection)
            {
                if (_QueueListOfConnection == null)
                {
                    _QueueListOfConnection = new Queue<List<Connection>>();
                }
                inListConnection.Clear();
                _QueueListOfConnection.Enqueue(inListConnection);
            }

            /// <summary>
            /// One half of a mirrored link. connectionIndexInToNode locates the partner entry in
            /// the target node's list.
            /// </summary>
            public struct Connection
            {
                public int toNodeIndex;
                public int connectionIndexInToNode;
                /// <summary>
                /// 0 means undecided or cut. +1 means the target is counted after this node and -1
                /// means before; the partner always holds the negated value.
                /// </summary>
                public int dir;
            }
        }
        /// <summary>
        /// Default builds the overlap graph each pass; _2d skips it and sorts roots by their
        /// existing detail_ordering.
        /// </summary>
        public enum SortMode
        {
            Default,
            _2d,
        }
    }
}
