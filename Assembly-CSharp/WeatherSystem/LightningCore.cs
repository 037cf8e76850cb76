/*
 * Builds a forking lightning mesh between two points and passes it to a callback. Generate
 * restarts GenerateThread as a coroutine. GenerateThread estimates the work with the lookup table
 * or DryRun and spreads it over the requested frames. It then runs GenerateSegments, which splits
 * the start–end line into jittered, forking Segment values, and GenerateMesh, which turns those
 * segments into one or more Mesh objects. Initialzie adds the renderer, material and filter, and
 * SetMesh swaps the shown mesh. The segment queue and point list are fields reused by every run.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace WeatherSystem
{
    public class LightningCore : MonoBehaviour
    {
        // SECTION: constant

        public static readonly string LIGHTNING_SHADER_NAME = "Weather/Lightning";

        // Ecah RANDOM_OFFSET_MIN will help to prevent generating exactly same vertex.
        private const float RANDOM_OFFSET_MIN = 0.01f;
        // Each RANDOM_ROTATION_MIN will help fork up to stop duplicating.
        private const float RANDOM_ROTATION_MIN = 30;

        // Using Shader.PropertyToID() to convert to int might be more effective if T = int.
        // Shader's name should not be change as it's self explainablely.
        private readonly string UNIFORM_INTENSITY = "_Intensity";
        private readonly string UNIFORM_INSIDECOLOR = "_InsideColor";
        private readonly string UNIFORM_OUTSIDECOLOR = "_OutsideColor";

        // SECTION: Inspector
        // Lightning rendering configuration:
        /// <summary>
        /// If lightning's "jag" part isn't smooth enough. It might be a good idea to extend 
        /// this number. However, doing so will incease geometry pressure quide a bit.
        /// 
        /// A set of data in a look up table is provided for your reference. Columns represent
        /// iteration, rows represent generation and the paired values will be 
        /// [Ideal segment number], [loop count contribute to CPU load].
        /// 
        /// 取出代數作為列、疊代數作為欄的資料，其中代數不能大於疊代數。此表格
        /// 以Queue儲存.每個線段有兩段分支線段，每一代會將目前Queue中的線段
        /// 進行上述之計算，每個分枝會產生兩個線段。迭代代數越低時，迴圈次數越低，
        /// 但裁切的再分割數也越低，代、迭代數越高時，再分割數越高越，但也
        /// 需要更多的迴圈數才能生成(範例是8次迭代的版本)。因此，生成更多的
        /// 再分割數需要更長的時間，當0次迭代時，無論設定何代，皆沒有效果。
        /// 
        /// generation		0			1			2			3
        ///	iteration
        ///		8			256 / 255	384 / 382	704 / 695 	1344 / 1288
        ///		9			512 / 511	768 / 766 	1408 / 1399 2688 / 2632
        ///		10			1024 / 1023	1536 / 1534	2816 / 2807	5376 / 5320
        public int iteration = 8;

        /// <summary>
        /// Generation determine the number of fork, instead of its length, has its limitation.
        /// </summary>
        public int maxForkGeneration = 3;

        /// <summary>
        /// As the matching Generate argument, this scales a fork relative to the first half of the
        /// segment it leaves, so 1.5 gives a fork 0.75 times the parent's length.
        /// </summary>
        public float forkLengthScalar = 1.5f;

        // Mesh configuration:
        public float widthAttenuation = 0.5f;

        public float segmentWidth = 0.2f;

        /// <summary>
        /// As the matching Generate argument, the offset fraction is drawn from [0.01, max(0.01,
        /// value)] and multiplied by the segment length, so 0.2 on a 10-unit segment moves the
        /// midpoint up to 2 units.
        /// </summary>
        public float randomMidOffsetRadius = 0.2f;

        /// <summary>
        /// As the matching Generate argument, a fork's tilt is drawn in degrees from [30, max(30,
        /// value)], so 40 gives 30 to 40 degrees.
        /// </summary>
        public float randomRotation = 40;
        // !SECTION

        // SECTION: Shaders

        public Color32 insideColor
        {
            get
            {
                // Until Initialzie has run there is no material, so the getter returns white and
                // the setter does nothing.
                if (null != mat)
                {
                    return mat.GetColor(UNIFORM_INSIDECOLOR);
                }
                return Color.white;
            }
            set
            {
                if (null != mat)
                {
                    mat.SetColor(UNIFORM_INSIDECOLOR, value);
                }
            }
        }

        public Color32 outsideColor
        {
            get
            {

                if (null != mat)
                {
                    return mat.GetColor(UNIFORM_OUTSIDECOLOR);
                }
                return Color.white;
            }
            set
            {
                if (null != mat)
                {
                    mat.SetColor(UNIFORM_OUTSIDECOLOR, value);
                }
            }

        }

        public float intensity
        {
            get
            {

                if (null != mat)
                {
                    // Without a material the intensity reads as 1, and writes are dropped.
                    return mat.GetFloat(UNIFORM_INTENSITY);
                }
                return 1;
            }
            set
            {
                if (null != mat)
                {
                    mat.SetFloat(UNIFORM_INTENSITY, value);
                }
            }
        }
        //!SECTION

        public struct Segment
        {
            public Vector3 start;
            public Vector3 end;
            /// <summary>
            /// Fork depth: 0 for the main bolt, one more for each fork, and -1 only in the scratch
            /// values GenerateSegments creates before assigning them.
            /// </summary>
            public int generation;

            public Segment(Vector3 s, Vector3 e, int g)
            {
                start = s;
                end = e;
                generation = g;
            }

            /// <summary>
            /// Copies through ref only to avoid passing the vectors by value; the stored fields are
            /// still independent copies.
            /// </summary>
            public Segment(ref Vector3 s, ref Vector3 e, int g)
            {
                start = s;
                end = e;
                generation = g;
            }

            public Segment(float sx, float sy, float sz, float ex, float ey, float ez, int g)
            {
                start = new Vector3(sx, sy, sz);
                end = new Vector3(ex, ey, ez);
                generation = g;
            }

            /// <summary>
            /// Lets GenerateSegments reuse one scratch struct per role; because Segment is a value
            /// type, q.Enqueue stores a copy, so later Assign calls don't change queued entries.
            /// </summary>
            public void Assign(ref Vector3 s, ref Vector3 e, int g)
            {
                start = s;
                end = e;
                generation = g;
            }

            public override int GetHashCode()
            {
                // XOR of both ends, so a segment and its reverse share a hash, although Equals
                // tells them apart.
                return start.GetHashCode() ^ end.GetHashCode();
            }

            public override bool Equals(System.Object obj)
            {
                if (obj == null)
                    return false;
                if (!obj.GetType().Equals(GetType()))
                    return false;
                Segment o = (Segment)obj;
                // Generation is ignored, so a fork and a main segment with the same ends count as
                // equal.
                return start.Equals(o.start) && end.Equals(o.end);
            }

            /// <summary>
            /// A shared comparer with the same rules as Equals, for hash sets or dictionaries of
            /// segments without boxing.
            /// </summary>
            public static SegmentComparer segmentComparer = new SegmentComparer();

            public class SegmentComparer : IEqualityComparer<Segment> {
                public SegmentComparer(){}
                public bool Equals(Segment x, Segment y)
                {
                    return x.start.Equals(y.start) && x.end.Equals(y.end);
                }

                public int GetHashCode(Segment obj)
                {
                    return obj.start.GetHashCode() ^ obj.end.GetHashCode();
                }
            }
        }

        private MeshFilter lightningMF = null;
        private Material mat = null;

        private bool bInit = false;

        /// <summary>
        /// Precomputed DryRun results keyed by iteration, then generation, holding (segment count,
        /// inner loop count). With generation 0 there are no forks, so each pass doubles the count:
        /// 2^8 = 256 segments from 1+2+…+128 = 255 loops.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<int, KeyValuePair<int, int>>> IT_GEN_SEGNUM_LOOPCNT_LUT = new Dictionary<int, Dictionary<int, KeyValuePair<int, int>>>
        {
            {8, new Dictionary<int, KeyValuePair<int, int>> {
                    {0, new KeyValuePair<int, int>(256, 255)},
                    {1, new KeyValuePair<int, int>(384, 382)},
                    {2, new KeyValuePair<int, int>(704, 695)},
                    {3, new KeyValuePair<int, int>(1344, 1288)}
                }
            },
            {9, new Dictionary<int, KeyValuePair<int, int>> {
                    {0, new KeyValuePair<int, int>(512, 511)},
                    {1, new KeyValuePair<int, int>(768, 766)},
                    {2, new KeyValuePair<int, int>(1408, 1399)},
                    {3, new KeyValuePair<int, int>(2688, 2632)}
                }
            },
            {10, new Dictionary<int, KeyValuePair<int, int>> {
                    {0, new KeyValuePair<int, int>(1024, 1023)},
                    {1, new KeyValuePair<int, int>(1536, 1534)},
                    {2, new KeyValuePair<int, int>(2816, 2807)},
                    {3, new KeyValuePair<int, int>(5376, 5320)}
                }
            }
        };

        int segQCapacity = 0;
        /// <summary>
        /// Cached across runs by GetSegQ, and handed on to GenerateMesh, so it must not be cleared
        /// while a mesh is still being built from it.
        /// </summary>
        Queue<Segment> genSegQ = null;

        public void Initialzie(Shader shader)
        {
            // The bInit guard stops a second call from adding duplicate components. A null shader
            // leaves the object uninitialised, so a later call can still succeed.
            if (bInit || null == shader)
            {
                return;
            }

            // Resetting the transform to identity makes the mesh's local coordinates equal world
            // coordinates, so the start and end points given to Generate land where expected.
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            MeshRenderer lr = gameObject.AddComponent<MeshRenderer>();
            mat = new Material(shader);
            lr.sharedMaterial = mat;

            lightningMF = gameObject.AddComponent<MeshFilter>();

            bInit = true;
        }

        /// <summary>
        /// Returns the table entry when it exists. Otherwise it repeats GenerateSegments' splitting
        /// with a queue of generation numbers only. For iteration 1 and generation 1, the single 0
        /// yields 0, 0 and a fork 1 (0 &lt; 1 + 0 and 0 &lt; 1), so seg = 3 and loop = 1.
        /// </summary>
        void DryRun(int iteration, int generation, out int seg, out int loop) {
            if (IT_GEN_SEGNUM_LOOPCNT_LUT.ContainsKey(iteration) && IT_GEN_SEGNUM_LOOPCNT_LUT[iteration].ContainsKey(generation)) {
                seg = IT_GEN_SEGNUM_LOOPCNT_LUT[iteration][generation].Key;
                loop = IT_GEN_SEGNUM_LOOPCNT_LUT[iteration][generation].Value;
                return;
            }
            Queue<int> q = new Queue<int>((int)Mathf.Pow(2, iteration));
            q.Enqueue(0);
            int t = 0;
            for (int i = 0; i < iteration; i++) {
                int c = q.Count;
                for (int j = 0;  j < c; j++) {
                    t++;
                    int r = q.Dequeue();
                    q.Enqueue(r);
                    q.Enqueue(r);
                    // The same fork test as GenerateSegments, so the counts match the real run.
                    if (i < generation + r && r < generation) {
                        q.Enqueue(r + 1);
                    }
                }
            }
            seg = q.Count;
            loop = t;
        }
        
        public void Generate(int totalFrames, 
            int iteration, int maxForkGeneration, float forkLengthScalar,
            float widthAttenuation, float segmentWidth, float randomMidOffsetRadius, float randomRotation,
            Vector3 start, Vector3 end, Action<Mesh> afterGenerated)
        {
            // Stops any earlier run first, because both runs would otherwise share the cached
            // segment queue and point list.
            StopAllCoroutines();
            StartCoroutine(GenerateThread(totalFrames, iteration, maxForkGeneration, forkLengthScalar,
                widthAttenuation, segmentWidth, randomMidOffsetRadius, randomRotation,
                start, end, afterGenerated));
        }

        IEnumerator GenerateThread(int totalFrames, 
            int _iteration, int _maxForkGeneration, float _forkLengthScalar,
            float _widthAttenuation, float _segmentWidth, float _randomMidOffsetRadius, float _randomRotation,
            Vector3 start, Vector3 end, Action<Mesh> afterGenerated)
        {
            Queue<Segment> segs = null;
            int it = _iteration, gen = _maxForkGeneration;
            float lenScalar = _forkLengthScalar, widthAttenu = _widthAttenuation, segWidth = _segmentWidth,
            randomOffset = _randomMidOffsetRadius, randomRot = _randomRotation;

            int loopPerFrame = 0, loopCnt = 0, segNum = 0;

            int begin = Time.frameCount;

            // A zero or negative frame count means no budget. The counts stay 0, both stages below
            // drain in this call, and GenerateSegments sizes its queue as 2^iteration.
            if (totalFrames <= 0)
            {
                loopPerFrame = Int32.MaxValue;
            }
            else
            {
                DryRun(it, gen, out segNum, out loopCnt);
                // The budget covers one segment pass plus two units per final segment for the mesh
                // pass, split over totalFrames + 1. With iteration 8, generation 3 and totalFrames
                // 9: ceil((2·1344 + 1288) / 10) = 398 loops per frame.
                totalFrames = totalFrames + 1;
                loopPerFrame = Mathf.CeilToInt((2 * segNum + loopCnt) * (1.0f / totalFrames));
            }

            // Runs as a nested coroutine only when the budget is smaller than the segment work.
            // Otherwise MoveNext is pumped here until done, so no frame is spent even if the
            // budget check would yield.
            if (loopPerFrame < loopCnt)
            {
                yield return StartCoroutine(GenerateSegments(segNum, loopPerFrame, it, gen, lenScalar, randomOffset, randomRot, 
                    start, end, q => segs = q));
            }
            else
            {
                IEnumerator ie = GenerateSegments(segNum, loopPerFrame, it, gen, lenScalar, randomOffset, randomRot, 
                    start, end, q => segs = q);
                while (ie.MoveNext()) ;
            }

            // The same choice for the mesh stage, compared against twice the segment count.
            if (loopPerFrame < 2 * segNum)
            {
                yield return StartCoroutine(GenerateMesh(loopPerFrame, segWidth, widthAttenu, segs, m => { if (afterGenerated != null) afterGenerated(m); }));
            }
            else
            {
                IEnumerator ie = GenerateMesh(loopPerFrame, segWidth, widthAttenu, segs, m => { if (afterGenerated != null) afterGenerated(m); });
                while (ie.MoveNext()) ;
            }
        }

        public void SetMesh(Mesh m)
        {
            if (null != lightningMF)
            {
                // The old mesh is detached before Destroy, so the filter never holds a destroyed
                // mesh. Only meshes set through the filter are destroyed here.
                Mesh meshInUsed = lightningMF.sharedMesh;
                if (null != meshInUsed)
                {
                    lightningMF.sharedMesh = null;
                    Destroy(meshInUsed);
                }
            }
            lightningMF.sharedMesh = m;
        }

        Queue<Segment> GetSegQ(int capacity)
        {
            // The queue is replaced only when a larger capacity is asked for. Smaller requests
            // reuse it after Clear.
            if (segQCapacity < capacity || null == genSegQ)
            {
                segQCapacity = capacity;
                genSegQ = new Queue<Segment>(capacity);
            }
            genSegQ.Clear();
            return genSegQ;
        }

        IEnumerator GenerateSegments(int segNum, int yieldAt, int totalIteraion, int  maxForkGen, 
            float lenScalar, float randomOffset, float randomRot, 
            Vector3 start, Vector3 end, Action<Queue<Segment>> callback) {
            Segment p = new Segment(0, 0, 0, 0, 0, 0, -1);
            Segment p1 = new Segment(0, 0, 0, 0, 0, 0, -1);
            Segment p2 = new Segment(0, 0, 0, 0, 0, 0, -1);
            Segment p3 = new Segment(0, 0, 0, 0, 0, 0, -1);

            // Seeds Unity's global random state from milliseconds since startup, so each run gives
            // a different bolt and also resets the state for other users of UnityEngine.Random.
            int seed = Mathf.FloorToInt(Time.realtimeSinceStartup * 1000);
            UnityEngine.Random.InitState(seed);

            p.Assign(ref start, ref end, 0);
            int cap = segNum > 0 ? segNum : (int)Mathf.Pow(2, totalIteraion);
            Queue<Segment> q = GetSegQ(cap);
            q.Enqueue(p);
            int curLoop = 0, loop = 0;
            // Each pass dequeues only the c segments present at its start. Children queued during
            // the pass wait for the next pass, so the queue advances one subdivision level per
            // pass.
            for (int i = 0; i < totalIteraion; i++)
            {
                int c = q.Count;
                float ioffset = randomOffset;
                float irot = randomRot;

                float rLenScalar = lenScalar;
                for (int j = 0; j < c; j++)
                {
                    loop ++;
                    Segment seg = q.Dequeue();
                    Vector3 mid = (seg.end + seg.start) * 0.5f;
                    Vector3 tangent = seg.end - seg.start;
                    Vector3 normalizedTangent = tangent.normalized;
                    
                    float offset = UnityEngine.Random.Range(RANDOM_OFFSET_MIN, Mathf.Max(RANDOM_OFFSET_MIN, ioffset));
                    // insideUnitSphere has length at most 1, so the midpoint moves at most offset
                    // times the segment length, in any direction.
                    mid = mid + UnityEngine.Random.insideUnitSphere * offset * tangent.magnitude;
                    p1.Assign(ref seg.start, ref mid, seg.generation);
                    q.Enqueue(p1);
                    p2.Assign(ref mid, ref seg.end, seg.generation);
                    q.Enqueue(p2);

                    // With maxForkGen 3, generation-0 segments fork while i < 3, generation 1
                    // while i < 4, generation 2 while i < 5, and generation 3 never, so forks only
                    // start in early passes.
                    if (i < maxForkGen + seg.generation && seg.generation < maxForkGen)
                    {
                        Vector3 fork = p1.end - p1.start;
                        float rotX = Mathf.Deg2Rad * UnityEngine.Random.Range(RANDOM_ROTATION_MIN, Mathf.Max(RANDOM_ROTATION_MIN, irot));
                        float rotY = UnityEngine.Random.Range(0, Mathf.PI * 2);
                        float sinRotX = Mathf.Sin(rotX);
                        float cosRotX = Mathf.Cos(rotX);
                        float sinRotY = Mathf.Sin(rotY);
                        float cosRotY = Mathf.Cos(rotY);
                        // A unit direction tilted rotX from up, at azimuth rotY. FromToRotation
                        // maps up onto it, and the same rotation is applied to the first half's
                        // vector, turning it by rotX around a random axis.
                        Vector3 offsetFactor = new Vector3(sinRotX * cosRotY, cosRotX, sinRotX * sinRotY);
                        Quaternion rotation = Quaternion.FromToRotation(Vector3.up, offsetFactor);

                        fork = rotation * fork;
                        fork = fork * rLenScalar;

                        Vector3 forkEnd = mid + fork;

                        p3.Assign(ref mid, ref forkEnd, seg.generation + 1);
                        q.Enqueue(p3);
                    }

                    // The post-increment means a yield comes after yieldAt + 1 segments, not
                    // yieldAt.
                    if (curLoop++ >= yieldAt)
                    {
                        curLoop = 0;
                        yield return null;
                    }
                }
            }
            // The callback hands back the cached genSegQ itself, in breadth-first order, where
            // each parent is replaced by its first half, its second half and any fork.
            callback(q);
            yield break;
        }

        List<Vector3> segPoints = null;
        List<Vector3> GetSegPoints(int capacity){
            // Capacity only grows. The returned list is this field, which GenerateMesh uses
            // directly.
            if (null != segPoints && segPoints.Capacity < capacity) {
                segPoints.Capacity = capacity;
            } else if (null == segPoints) {
                segPoints = new List<Vector3>(capacity);
            }
            segPoints.Clear();
            return segPoints;
        }

        IEnumerator GenerateMesh(int yieldAt, float segWidth, float widthAttenu, Queue<Segment> segments,  Action<Mesh> callback)
        {
            Segment seg;
            Vector3 a, b = Vector3.zero;
            // Compares squared lengths to avoid a square root. With segWidth 0.2 and widthAttenu
            // 0.5, segments of length 0.1 or less are merged into the current strip.
            float threshSqrMag = segWidth * widthAttenu;
            threshSqrMag *= threshSqrMag;
            GetSegPoints(segments.Count);
            {
                using (Queue<Segment>.Enumerator it = segments.GetEnumerator())
                {
                    int curLoop = 0;
                    for (int i = 0; it.MoveNext(); i++)
                    {
                        {
                            curLoop++;
                            seg = it.Current;
                            a = seg.end - seg.start;
                            // The first segment has no previous edge offset, so b starts as a
                            // vertical vector of length segWidth. Later segments take the
                            // normalised difference between their own direction and the previous
                            // b, scaled to segWidth.
                            if (i == 0)
                            {
                                b = new Vector3(0, segWidth, 0);
                            }
                            else
                            {
                                b = segWidth * (a.normalized - b.normalized).normalized;
                                segPoints.Add(a + b);
                            }
                            // A short segment that isn't last extends the strip, and only the
                            // first one adds a point here. A long segment or the last one closes
                            // the strip and builds a mesh from the points gathered so far.
                            if (i < segments.Count - 1 && a.sqrMagnitude <= threshSqrMag)
                            {
                                if (i == 0)
                                {
                                    segPoints.Add(a + b);
                                }
                            }
                            else
                            {
                                segPoints.Add(a - b);
                                Vector3 v20, v21, v0, v1, v2, v3;
                                int s = segPoints.Count;
                                if (s != 0)
                                {
                                    // A separate Mesh is created and passed to the callback each
                                    // time a strip closes, so one run can give several callbacks.
                                    Mesh m = new Mesh();
                                    LightningMeshBuilder.CreateMesh(segPoints, segWidth, 
                                        out v20, out v21, out v0, out v1, out v2, out v3, 
                                        out Vector3[] verts, out Vector2[] uvs, out Color[] colors, out Vector4[] tangents, out Vector3[] normals, out int[] tris, out Vector2[] uv3s);
                                    m.vertices = verts;
                                    m.uv = uvs;
                                    m.colors = colors;
                                    m.tangents = tangents;
                                    m.normals = normals;
                                    m.triangles = tris;
                                    m.uv3 = uv3s;
                                    if (callback != null)
                                    {
                                        callback(m);
                                    }
                                }
                                // Since b becomes a − b, the new strip's first point a − b equals
                                // the old b.
                                b = a - b;
                                segPoints.Clear();
                                segPoints.Add(a - b);
                            }
                        }

                        // curLoop is counted before this test, so the mesh stage yields after
                        // exactly yieldAt segments.
                        if (curLoop >= yieldAt)
                        {
                            curLoop = 0;
                            yield return null;
                        }
                    }
                }
            }

            // One more frame passes before the coroutine ends, so a caller waiting on it resumes a
            // frame after the last mesh callback.
            yield return null;
        }
    }
}
