// Stand-in for the Unity engine's Physics2D: its settings (gravity, iterations, the layer
// collision matrix: every layer collides with every layer) and its queries. The fixed step's
// moves and contacts are in Physics2DStep.
// The queries answer from the world bounds (Collider2D.bounds) of the enabled colliders on live,
// active objects, honouring the layer mask ((1 << layer) & mask) and the depth range (transform
// z); as with the engine's default settings, a cast that starts inside a collider hits it at
// distance 0. Overlap results come nearest first (by the
// distance from the query's centre to the bounds' centre); ray and box casts are a segment test
// against each box (for a box cast, the box grown by the cast box's half size) ordered by distance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        static readonly int[] s_layerCollisionMasks = NewMatrix();

        static int[] NewMatrix()
        {
            int[] masks = new int[32];
            for (int i = 0; i < masks.Length; i++)
            {
                masks[i] = AllLayers;
            }
            return masks;
        }

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static int velocityIterations { get; set; } = 8;

        // ---- layer collision matrix (every layer collides with every layer) ----
        public static int GetLayerCollisionMask(int layer)
        {
            return s_layerCollisionMasks[layer];
        }

        // ---- candidates ----
        internal static bool IsQueryable(Collider2D c)
        {
            return c != null && c.enabled && c.gameObject != null && c.gameObject.IsLive;
        }

        static List<Collider2D> Candidates(int layerMask, float minDepth, float maxDepth)
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!IsQueryable(c))
                {
                    continue;
                }
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || ((1 << layer) & layerMask) == 0)
                {
                    continue;
                }
                float z = c.transform.position.z;
                if (z < minDepth || z > maxDepth)
                {
                    continue;
                }
                list.Add(c);
            }
            return list;
        }

        static Collider2D[] Overlaps(Vector2 center, int layerMask, float minDepth, float maxDepth, Func<Bounds, bool> test)
        {
            var hits = new List<KeyValuePair<float, Collider2D>>();
            foreach (Collider2D c in Candidates(layerMask, minDepth, maxDepth))
            {
                // Every collider is tested here as its axis-aligned bounding box, so a circle,
                // polygon or turned box collider answers over its whole box; Unity tests the
                // collider's own shape.
                Bounds b = c.bounds;
                if (test(b))
                {
                    float dx = b.center.x - center.x, dy = b.center.y - center.y;
                    hits.Add(new KeyValuePair<float, Collider2D>(dx * dx + dy * dy, c));
                }
            }
            // A stable sort: equal distances keep the order found.
            var sorted = new List<Collider2D>(hits.Count);
            int[] order = new int[hits.Count];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            Array.Sort(order, (a, b) =>
            {
                int cmp = hits[a].Key.CompareTo(hits[b].Key);
                return cmp != 0 ? cmp : a.CompareTo(b);
            });
            foreach (int i in order)
            {
                sorted.Add(hits[i].Value);
            }
            return sorted.ToArray();
        }

        static int Fill<T>(T[] all, T[] results)
        {
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        // ---- point ----
        static bool ContainsPoint(Bounds b, Vector2 p)
        {
            return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlaps(point, layerMask, minDepth, maxDepth, b => ContainsPoint(b, point));
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(OverlapPointAll(point, layerMask, minDepth, maxDepth), results);
        }

        // ---- circle ----
        static bool CircleOverlaps(Bounds b, Vector2 c, float r)
        {
            float x = Math.Max(b.min.x, Math.Min(c.x, b.max.x));
            float y = Math.Max(b.min.y, Math.Min(c.y, b.max.y));
            float dx = c.x - x, dy = c.y - y;
            return dx * dx + dy * dy <= r * r;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlaps(point, layerMask, minDepth, maxDepth, b => CircleOverlaps(b, point, radius));
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(OverlapCircleAll(point, radius, layerMask, minDepth, maxDepth), results);
        }

        // ---- box (size, angle in degrees about z): a separating-axis test of the turned box
        // against each axis-aligned bounds ----
        static bool BoxOverlaps(Bounds b, Vector2 center, Vector2 size, float angle)
        {
            double rad = angle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
            Vector2 u = new Vector2(cos, sin), v = new Vector2(-sin, cos);
            float hx = Math.Abs(size.x) * 0.5f, hy = Math.Abs(size.y) * 0.5f;
            float ex = b.extents.x, ey = b.extents.y;
            Vector2 d = new Vector2(b.center.x - center.x, b.center.y - center.y);
            Vector2[] axes = { new Vector2(1f, 0f), new Vector2(0f, 1f), u, v };
            foreach (Vector2 a in axes)
            {
                float rAabb = ex * Math.Abs(a.x) + ey * Math.Abs(a.y);
                float rBox = hx * Math.Abs(Vector2.Dot(u, a)) + hy * Math.Abs(Vector2.Dot(v, a));
                if (Math.Abs(Vector2.Dot(d, a)) > rAabb + rBox + 1e-6f)
                {
                    return false;
                }
            }
            return true;
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlaps(point, layerMask, minDepth, maxDepth, b => BoxOverlaps(b, point, size, angle));
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(OverlapBoxAll(point, size, angle, layerMask, minDepth, maxDepth), results);
        }

        // ---- casts ----
        // Segment from o along unit d for up to maxDist against the box [min, max] (slab test).
        // Starting inside counts as a hit at 0.
        static bool SegmentHitsBox(Vector2 o, Vector2 d, float maxDist, Vector2 min, Vector2 max, out float t)
        {
            t = 0f;
            if (o.x >= min.x && o.x <= max.x && o.y >= min.y && o.y <= max.y)
            {
                return true;
            }
            float tMin = 0f, tMax = maxDist;
            for (int axis = 0; axis < 2; axis++)
            {
                float oi = axis == 0 ? o.x : o.y;
                float di = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y;
                float hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < lo || oi > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            t = tMin;
            return true;
        }

        static RaycastHit2D[] Cast(Vector2 origin, Vector2 halfExtents, Vector2 size, float angle, bool isBox, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            Vector2 d = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            float maxDist = distance < 0f ? 0f : distance;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask, minDepth, maxDepth))
            {
                Bounds b = c.bounds;
                Vector2 bMin = b.min, bMax = b.max;
                float t;
                if (isBox && BoxOverlaps(b, origin, size, angle))
                {
                    t = 0f;
                }
                else if (!SegmentHitsBox(origin, d, maxDist, bMin - halfExtents, bMax + halfExtents, out t))
                {
                    continue;
                }
                Vector2 centroid = origin + d * t;
                Vector2 point = centroid;
                if (isBox)
                {
                    // The middle of where the cast box at the hit meets the bounds.
                    Vector2 lo = centroid - halfExtents, hi = centroid + halfExtents;
                    float x0 = Math.Max(lo.x, bMin.x), x1 = Math.Min(hi.x, bMax.x);
                    float y0 = Math.Max(lo.y, bMin.y), y1 = Math.Min(hi.y, bMax.y);
                    point = new Vector2((x0 + x1) * 0.5f, (y0 + y1) * 0.5f);
                }
                // Only collider, distance, centroid and point are filled in here; Unity also gives
                // each hit its surface normal and its fraction of the cast distance.
                RaycastHit2D hit = new RaycastHit2D();
                hit.collider = c;
                hit.distance = t;
                hit.centroid = centroid;
                hit.point = point;
                hits.Add(hit);
            }
            RaycastHit2D[] arr = hits.ToArray();
            int[] order = new int[arr.Length];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            Array.Sort(order, (a, b) =>
            {
                int cmp = arr[a].distance.CompareTo(arr[b].distance);
                return cmp != 0 ? cmp : a.CompareTo(b);
            });
            RaycastHit2D[] sorted = new RaycastHit2D[arr.Length];
            for (int i = 0; i < order.Length; i++)
            {
                sorted[i] = arr[order[i]];
            }
            return sorted;
        }

        static RaycastHit2D FirstHit(RaycastHit2D[] all)
        {
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(origin, Vector2.zero, Vector2.zero, 0f, false, direction, distance, layerMask, minDepth, maxDepth);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(RaycastAll(origin, direction, distance, layerMask, minDepth, maxDepth), results);
        }

        // The box (size, angle in degrees) swept from origin along direction. A turned box is swept
        // as its axis-aligned outline; a box already overlapping at the start is hit at distance 0.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return FirstHit(BoxCastAll(origin, size, angle, direction, distance, layerMask, minDepth, maxDepth));
        }

        /// <summary>
        /// BoxCastAll is private in this stub, while Unity's Physics2D.BoxCastAll is public.
        /// </summary>
        static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            double rad = angle * Math.PI / 180.0;
            float cos = (float)Math.Abs(Math.Cos(rad)), sin = (float)Math.Abs(Math.Sin(rad));
            float hx = Math.Abs(size.x) * 0.5f, hy = Math.Abs(size.y) * 0.5f;
            Vector2 half = new Vector2(hx * cos + hy * sin, hx * sin + hy * cos);
            return Cast(origin, half, size, angle, true, direction, distance, layerMask, minDepth, maxDepth);
        }

    }
}
