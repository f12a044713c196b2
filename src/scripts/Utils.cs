/*
 * Static helpers for a Unity game: loading prefabs and sprites by name, 2D and 3D intersection and
 * distance tests, debug line drawing, and string, enum and time formatting. Most of the rest are
 * coroutines that animate position, rotation, scale or color. They follow one pattern: elapsed
 * frame time becomes a progress t clamped to [0,1], an optional AnimationCurve may reshape t, the
 * result is applied to the target, and the loop ends on the frame where t reaches 1. The only
 * mutable shared state is the static counter behind UniqueKeyCode.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using Extensions;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// The class is static so that Shuffle can be an extension method on IList&lt;T&gt;.
/// </summary>
public static class Utils {
    //计数器
    private static int counter;

    /// <summary>
    /// Return the camera's visible area as a rect in world coordinates.
    /// </summary>
    public static Rect GetScreenRectInWorld() {
        // Viewport (0,0) is the bottom-left of the main camera's view and (1,1) the top-right.
        // Converting to Vector2 drops z, so width and height are simply the differences between
        // the two corners.
        Camera cam = Camera.main;
        Vector2 a = cam.ViewportToWorldPoint(Vector3.zero);
        Vector2 b = cam.ViewportToWorldPoint(Vector3.one);
        return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
    }

    /// <summary>
    /// Recursively set a layer to a transform.
    /// </summary>
    public static void MoveToLayer(Transform root, int layer) {
        // Depth-first walk with an explicit stack instead of recursion. The root and every
        // descendant get the layer, whether active or not.
        var stack = new Stack<Transform>();

        stack.Push(root);

        while (stack.Count != 0) {
            var c = stack.Pop();
            c.gameObject.layer = layer;

            foreach (Transform child in c) {
                stack.Push(child);
            }
        }
    }

    public static GameObject LoadPrefab(string name) {
        // The literal name "null" marks an intentionally empty entry and returns null without
        // logging. Any other name that fails to resolve is logged as an error. LoadSprite uses the
        // same convention.
        if (name == "null")
            return null;

        var go = AssetLoader.GetAssetByName<GameObject>(name);
        if (go == null) {
            Debug.LogError("Could not load prefab with name: " + name);
            return null;
        }
        return go;
    }

    public static Sprite LoadSprite(string name) {
        if (name == "null")
            return null;

        var sprite = AssetLoader.GetSpriteByName(name);

        if (sprite == null) {
            Debug.LogError("Could not load sprite with name: " + name);
            return null;
        }

        return sprite;
    }

    public static GameObject InstantiatePrefab(string name) {
        var prefab = LoadPrefab(name);
        if (prefab == null)
            return null;
        return InstantiatePrefab(prefab);
    }

    public static GameObject InstantiatePrefab(GameObject prefab) {
        if (prefab == null)
            return null;

        return GameObject.Instantiate(prefab);
    }

    /// <summary>
    /// Shuffling method with pseudo random.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, PseudoRandom rng = null) {
        // Fisher–Yates in place. n walks down from the last index, and each step swaps list[n]
        // with list[k], where k comes from rng.Next(n + 1). Lists of 0 or 1 items are left
        // unchanged.
        if (rng == null)
            rng = PseudoRandom._instance;

        int n = list.Count;
        while (n > 1) {
            n--;
            var k = rng.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Draw a 3D box.
    /// </summary>
    public static void DebugDrawBox(Bounds bounds, Color color) {
        bounds.Corners(out Vector3[] corners);
        DebugDrawBox(corners, color);
    }

    /// <summary>
    /// Draw a 3D box.
    /// </summary>
    public static void DebugDrawBox(Vector3[] corners, Color color) {
        // Draws twelve edges: two closed loops (5-1-7-3 and 2-6-4-0), then four lines joining 5-2,
        // 1-6, 7-4 and 3-0. The array must hold at least eight corners, ordered so that these
        // pairs are real box edges.
        Debug.DrawLine(corners[5], corners[1], color);
        Debug.DrawLine(corners[1], corners[7], color);
        Debug.DrawLine(corners[7], corners[3], color);
        Debug.DrawLine(corners[3], corners[5], color);

        Debug.DrawLine(corners[2], corners[6], color);
        Debug.DrawLine(corners[6], corners[4], color);
        Debug.DrawLine(corners[4], corners[0], color);
        Debug.DrawLine(corners[0], corners[2], color);

        Debug.DrawLine(corners[5], corners[2], color);
        Debug.DrawLine(corners[1], corners[6], color);
        Debug.DrawLine(corners[7], corners[4], color);
        Debug.DrawLine(corners[3], corners[0], color);
    }

    public static void DebugDrawRect(Vector3[] corners, Color color) {
        Debug.DrawLine(corners[0], corners[1], color);
        Debug.DrawLine(corners[1], corners[2], color);
        Debug.DrawLine(corners[2], corners[3], color);
        Debug.DrawLine(corners[3], corners[0], color);
    }

    public static IEnumerator MoveToTarget(Transform tr, Vector3 target, float duration) {
        // The start position is captured once. Position is set before the end check, so the final
        // frame lands exactly on target. elapsed grows only after the yield, so the first frame
        // shows the start.
        Vector3 start = tr.position;
        float elapsed = 0f;

        while (true) {
            float t = Mathf.Clamp01(elapsed / duration);

            tr.position = Vector3.Lerp(start, target, t);

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    /// <summary>
    /// Fast Circle-Rectangle intersection. Returns true if the given circle C intersects
    /// the given rectangle R.
    /// </summary>
    /// <param name="C">Circle represented as a center Vector2 and a radius float</param>
    /// <param name="R">Rectangle</param>
    public static bool IntersectsCircleRect(Circle C, Rect R) {
        // check if the circle's center lies inside the rectangle
        if (R.Contains(C.center))
            return true;

        // check if the rectangle's center lies inside the circle
        if (C.Contains(R.center))
            return true;

        // Once both center tests fail, the shapes can only overlap if the circle crosses one of
        // the four edges. These are tested bottom, right, top, left, stopping at the first hit.
        Vector2[] vertices = {
            new Vector2(R.xMin, R.yMin),
            new Vector2(R.xMax, R.yMin),
            new Vector2(R.xMax, R.yMax),
            new Vector2(R.xMin, R.yMax)
        };

        return IntersectsCircleLine(C, vertices[0], vertices[1]) ||
            IntersectsCircleLine(C, vertices[1], vertices[2]) ||
            IntersectsCircleLine(C, vertices[2], vertices[3]) ||
            IntersectsCircleLine(C, vertices[3], vertices[0]);
    }

    public static bool IntersectsCircleLine(Circle C, Vector2 P, Vector2 Q) {
        // Solves |P + tV - C|² = r² as a·t² + b·t + c = 0. A root in [0,1] is a point of segment
        // PQ on the circle. Example: center (0,0), r 1, P (-2,0), Q (2,0) gives a 16, b -16, c 3
        // and discriminant 64, so t1 = (16 - 8) / 32 = 0.25, the point (-1,0).
        Vector2 V = Q - P;
        Vector2 W = P - C.center;

        float a = Vector2.Dot(V, V);
        float b = 2.0f * Vector2.Dot(W, V);
        float c = Vector2.Dot(W, W) - C.radius * C.radius;
        float discriminant = b * b - 4.0f * a * c;

        if (discriminant < 0.0f)
            return false;

        // only need to find one solution since if there's
        // at least  one the points lies within the circle's
        // radius.
        float t;
        if (discriminant == 0.0f) {
            t = -b / (2.0f * a);
            return t >= 0.0f && t <= 1.0f;
        }

        discriminant = Mathf.Sqrt(discriminant);

        // A segment lying wholly inside the circle has both roots outside [0,1], so this method
        // returns false for it.
        float t1 = (-b - discriminant) / (2.0f * a);

        if (t1 >= 0.0f && t1 <= 1.0f)
            return true;

        float t2 = (-b + discriminant) / (2.0f * a);

        if (t2 >= 0.0f && t2 <= 1.0f)
            return true;

        return false;
    }

    public static bool IntersectSegmentAABB(Vector2 p1, Vector2 p2, Rect a, out Vector2 q) {
        q = Vector2.zero;

        // Slab test. d becomes a unit direction, so tmin and tmax are distances along the segment
        // and start as [0, s]. Hits beyond either end are therefore rejected.
        Vector2 p = p1;
        Vector2 d = p2 - p1;
        var s = d.magnitude;

        d *= 1f / s;

        float tmin = 0.0f;
        float tmax = s;

        for (int i = 0; i < 2; ++i) {
            if (Mathf.Abs(d[i]) < Mathf.Epsilon) {
                // ray is parallel to slab. No hit if origin not within slab
                if (p[i] < a.min[i] || p[i] > a.max[i])
                    return false;
            } else {

                float ood = 1.0f / d[i];
                // These are the entry and exit distances for the slab of axis i (0 is x, 1 is y).
                // They are swapped for a negative direction, and the window [tmin, tmax] shrinks
                // to their overlap with the earlier slab.
                float t1 = (a.min[i] - p[i]) * ood;
                float t2 = (a.max[i] - p[i]) * ood;

                if (t1 > t2) {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }

                tmin = Mathf.Max(tmin, t1);
                tmax = Mathf.Min(tmax, t2);

                if (tmin > tmax)
                    return false;
            }
        }

        // q is the first point of the segment inside the rect; if p1 is already inside, tmin stays
        // 0 and q is p1. Example: p1 (0,0), p2 (10,0) and a rect from (2,-1) to (4,1). The x slab
        // gives 2 to 4, and y is parallel with 0 inside [-1,1], so q is (2,0).
        q = p + d * tmin;
        return true;
    }

    public static bool IntersectRayZeroPlane(Ray ray, out Vector3 worldPosition) {
        Vector3 planeNormal = Vector3.up;
        Vector3 planePoint = Vector3.zero;

        float denom = Vector3.Dot(ray.direction, planeNormal);
        if (Mathf.Abs(denom) > Mathf.Epsilon) {
            // For the fixed plane y = 0, d = -origin.y / direction.y. A negative d still returns
            // true, with the point behind the ray origin. Example: origin (0,10,0) and direction
            // (0,-1,0) give d = 10 and the point (0,0,0).
            float d = Vector3.Dot(planePoint - ray.origin, planeNormal) / denom;
            worldPosition = ray.GetPoint(d);
            return true;
        }

        Debug.LogError("Camera ray is parallel to plane. This shouldn't happen.");
        worldPosition = Vector3.zero;
        return false;
    }

    public static bool GetProjectedPointInSegment(Vector2 a, Vector2 b, Vector2 c, out Vector2 point) {
        point = Vector2.zero;

        Vector2 ab = b - a;

        // t is the projection of c onto ab, scaled by |ab|², so it is compared with Dot(ab, ab)
        // before dividing. Both endpoints count as outside. Example: a (0,0), b (4,0), c (1,3)
        // gives t 4 and denom 16, so t becomes 0.25 and point is (1,0).
        float t = Vector2.Dot(c - a, ab);

        if (t <= 0.0f) return false; // P is outside the segment, closer to A

        float denom = Vector2.Dot(ab, ab);

        if (t >= denom) return false; // P is outside the segment, closer to B

        t /= denom;

        point = a + t * ab; // P = A + t * (B - A)

        return true;
    }

    // Returns square of distance between C a-b segment
    public static float SqDistPointSegment(Vector2 a, Vector2 b, Vector2 c) {
        Vector2 ab = b - a;
        Vector2 ca = c - a;
        Vector2 cb = c - b;

        float t = Vector2.Dot(ca, ab);

        if (t <= 0.0f)
            return Vector2.Dot(ca, ca);

        float denom = Vector2.Dot(ab, ab);

        if (t >= denom)
            return Vector2.Dot(cb, cb);

        // Past either end, the distance is to the nearer endpoint. Inside the segment it follows
        // Pythagoras: |ca|² minus t² / |ab|². Example: a (0,0), b (4,0), c (1,3) gives 10 - 16 /
        // 16 = 9, a distance of 3.
        return Vector2.Dot(ca, ca) - t * t / denom;
    }

    public static bool InsideCamera(ref Vector3 point, Camera camera) {
        // point is overwritten with viewport coordinates even when the result is false. Only x and
        // y are tested, not z.
        point = camera.WorldToViewportPoint(point);

        if (point.x < 0f || point.x > 1f || point.y < 0f || point.y > 1f) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Utility function to create unique key.
    /// </summary>
    public static string UniqueKeyCode() {
        // Post-increment, so the first call returns "key-0", then "key-1", and so on.
        return "key-" + counter++;
    }

    public static int NumberOfSetBits(int i) {
        // Parallel bit count. Step one stores each 2-bit pair's count of set bits in that pair,
        // step two sums pairs into 4-bit groups, and step three sums into bytes. The multiply then
        // adds all bytes into the top byte, which >> 24 reads. Example: 7 becomes 6, then 3, and
        // 0x03030303 >> 24 gives 3.
        i = i - ((i >> 1) & 0x55555555);
        i = (i & 0x33333333) + ((i >> 2) & 0x33333333);
        return (((i + (i >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
    }

    /// <summary>
    /// Wrapper for c# 4.0 intdiv/divrem function.
    /// </summary>
    public static int DivRem(int dividend, int divisor, out int result) {
        // Returns the quotient and puts the remainder in result. Both truncate toward zero, so
        // DivRem(-7, 2, out r) returns -3 with r = -1. A divisor of 0 throws
        // DivideByZeroException.
        result = (dividend % divisor);
        return (dividend / divisor);
    }

    /// <summary>
    /// Wraps integer around given interval.
    /// </summary>
    public static int Wrap(int x, int lo, int hi) {
        // Maps x into [lo, hi). C# % keeps the dividend's sign, so a negative m is shifted up by
        // hi. Example: Wrap(-1, 0, 5) gives m -1 and result 4, while Wrap(7, 0, 5) gives 2. The
        // float overload works the same way: Wrap(-0.5f, 0f, 1f) gives 0.5.
        var m = (x - lo) % (hi - lo);
        return (m >= 0) ? (m + lo) : (m + hi);
    }

    /// <summary>
    /// Wraps integer around given interval.
    /// </summary>
    public static float Wrap(float x, float lo, float hi) {
        var m = (x - lo) % (hi - lo);
        return (m >= 0f) ? (m + lo) : (m + hi);
    }

    public static List<string> ReadFile(string path) {
        // Loads all lines into memory. The using block disposes the reader, and errors from
        // OpenText, such as a missing file, propagate to the caller.
        var list = new List<string>();

        using (var f = System.IO.File.OpenText(path)) {
            while (!f.EndOfStream) {
                list.Add(f.ReadLine());
            }
        }

        return list;
    }

    public static NeighborMask GetDirection(float angle) {
        // The floored angle falls into one of eight 45° sectors centered on multiples of 45, with
        // 0 as North, then NorthEast, East and so on. Example: 100 gives East, and 22.9 floors to
        // 22 and stays North. Angles of 360 or more give North, and negative angles match no
        // branch and keep the North default.
        angle = Mathf.Floor(angle);

        var direction = NeighborMask.North;

        if (angle >= 337.5f || (angle >= 0f && angle < 22.5f)) {
            direction = NeighborMask.North;
        } else if (angle >= 22.5f && angle < 67.5f) {
            direction = NeighborMask.NorthEast;
        } else if (angle >= 67.5f && angle < 112.5f) {
            direction = NeighborMask.East;
        } else if (angle >= 112.5f && angle < 157.5f) {
            direction = NeighborMask.SouthEast;
        } else if (angle >= 157.5f && angle < 202.5f) {
            direction = NeighborMask.South;
        } else if (angle >= 202.5f && angle < 247.5f) {
            direction = NeighborMask.SouthWest;
        } else if (angle >= 247.5f && angle < 292.5f) {
            direction = NeighborMask.West;
        } else if (angle >= 292.5f && angle < 337.5f) {
            direction = NeighborMask.NorthWest;
        }

        return direction;
    }

    public static IEnumerator Shake(Transform transform, float duration, float interval, float amount, bool restrictY = false) {
        // origPos is captured once and restored after the loop, so the object ends where it
        // started.
        Vector3 origPos = transform.position;

        float time = 0f;
        float timeToShake = 0f;

        while (true) {
            if (time > duration) {
                break;
            }

            if (timeToShake <= 0) {
                // insideUnitCircle is a Vector2, so offsets lie in x and y; restrictY leaves only
                // x.
                Vector3 offset = Random.insideUnitCircle * amount;

                if (restrictY) {
                    offset.y = 0;
                }

                transform.position = origPos + offset;

                // timeToShake counts down by frame time, so a new offset is chosen on the first
                // frame after each interval, not on every frame.
                timeToShake += interval;
            }

            yield return null;

            timeToShake -= Time.deltaTime;
            time += Time.deltaTime;
        }

        transform.position = origPos;
    }

    /// <summary>
    /// Modify the orientation of an object based on a vector of angles.
    /// This reorients itself to z = 0 on the end.
    /// </summary>
    public static IEnumerator OrientSelfShake(Transform transform, Vector3 shakeVector, float duration, float interval, bool returnOrig = true) {
        // Each step keeps only the yaw (Euler y), clears the x and z tilt, and applies a fresh
        // random local tilt within ±shakeVector.x and ±shakeVector.z. time advances by interval
        // rather than by measured time, giving about duration / interval steps. The null checks
        // stop the coroutine once the object is destroyed, and the final state is upright with the
        // yaw kept.
        float time = 0f;

        Vector3 resetOrientation = Vector3.zero;

        while (time < duration) {
            if (transform == null)
                yield break;

            float xRot = UnityEngine.Random.Range(-shakeVector.x, shakeVector.x);
            float zRot = UnityEngine.Random.Range(-shakeVector.z, shakeVector.z);

            resetOrientation = transform.rotation.eulerAngles;
            resetOrientation.x = resetOrientation.z = 0f;

            transform.rotation = Quaternion.Euler(resetOrientation);

            transform.Rotate(new Vector3(xRot, 0f, zRot), Space.Self);

            yield return new WaitForSeconds(interval);

            time += interval;
        }

        if (transform == null)
            yield break;

        resetOrientation = transform.rotation.eulerAngles;
        resetOrientation.x = resetOrientation.z = 0f;

        transform.rotation = Quaternion.Euler(resetOrientation);
    }

    public static IEnumerator AnimateThrowGameObject(GameObject go, Vector3 startPos, Vector3 target, float preDelay, float speed, AnimationCurve throwCurve, AnimationCurve throwHeightCurve, float heightToDist, float xRotationSpeed = 0f, float yRotationSpeed = 0f, bool destroyAfter = true, float destroyDelay = 0f) {
        yield return new WaitForSeconds(preDelay);

        Transform tr = go.transform;

        float dist = Vector3.Distance(startPos, target);
        // Height and duration scale with distance. For dist 10, heightToDist 0.3 and speed 5, h is
        // 3 and the throw lasts 2 seconds.
        float h = heightToDist * dist;
        float duration = dist / speed;

        float elapsed = 0f;
        while (true) {
            float t = Mathf.Clamp01(elapsed / duration);

            float td = throwCurve.Evaluate(t);
            float th = throwHeightCurve.Evaluate(t);

            Vector3 p = Vector3.Lerp(startPos, target, td);
            // y is replaced, not offset: it rises from 0 toward h, whatever the heights of
            // startPos and target.
            p.y = Mathf.Lerp(0f, h, th);

            tr.position = p;
            tr.Rotate(new Vector3(xRotationSpeed, yRotationSpeed));

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }

        if (destroyAfter) {
            yield return new WaitForSeconds(destroyDelay);
            GameObject.Destroy(go);
        }
    }

    /// <summary>
    /// Translate GameObject to target position.
    /// </summary>
    /// <param name="target">Target position.</param>
    public static IEnumerator TranslateGameObject(GameObject go, Vector3 startPos, Vector3 target, AnimationCurve heightCurve, AnimationCurve positionCurve, float duration) {
        // A null positionCurve gives linear motion. Vector3.Lerp clamps td to [0,1], so curve
        // values outside that range are cut off. heightCurve is added to the interpolated y.
        Transform tr = go.transform;

        float elapsed = 0f;
        while (true) {
            float t = Mathf.Clamp01(elapsed / duration);

            float td = t;
            float th = t;

            if (positionCurve != null) {
                td = positionCurve.Evaluate(t);
            }

            Vector3 p = Vector3.Lerp(startPos, target, td);

            if (heightCurve != null) {
                th = heightCurve.Evaluate(t);
                p.y += th;
            }

            tr.position = p;

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    public static IEnumerator TranslateGameObject(GameObject go, GameObject target, Vector3 offset, AnimationCurve heightCurve, AnimationCurve positionCurve, float duration) {
        // go and target are checked only here. The target position plus offset is re-read every
        // frame, so the motion follows a moving target. Unlike the other overload, heightCurve
        // sets y absolutely.
        if (go == null || target == null)
            yield break;

        Transform tr = go.transform;

        Vector3 startPos = go.transform.position;

        float elapsed = 0f;
        while (true) {
            float t = Mathf.Clamp01(elapsed / duration);

            float td = t;
            float th = t;

            if (positionCurve != null) {
                td = positionCurve.Evaluate(t);
            }

            Vector3 p = Vector3.Lerp(startPos, target.transform.position + offset, td);

            if (heightCurve != null) {
                th = heightCurve.Evaluate(t);
                p.y = th;
            }

            tr.position = p;

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    public static IEnumerator TranslateGameObjectForward(GameObject go, float distance, float duration, AnimationCurve positionCurve, AnimationCurve heightCurve = null) {
        Transform tr = go.transform;

        Vector3 startPos = tr.position;
        Vector3 target = startPos + tr.forward * distance;

        float elapsed = 0f;
        while (true) {
            // Recomputed from the current forward each frame, so turning the object bends the
            // path. The manual interpolation is unclamped, so curve values above 1 overshoot.
            // heightCurve sets y absolutely.
            target = startPos + tr.forward * distance;

            float t = Mathf.Clamp01(elapsed / duration);

            float td = t;
            float th = 0f;

            if (positionCurve != null) {
                td = positionCurve.Evaluate(t);
            }

            Vector3 p = startPos + td * (target - startPos);

            if (heightCurve != null) {
                th = heightCurve.Evaluate(t);
                p.y = th;
            }

            tr.position = p;

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    public static IEnumerator ScaleGameObject(GameObject go, AnimationCurve scaleCurve, float duration) {
        Transform tr = go.transform;

        float elapsed = 0f;
        while (true) {
            // tr == null becomes true once the object is destroyed, ending the coroutine. A null
            // scaleCurve holds a uniform scale of 1.
            if (tr == null)
                yield break;

            float t = Mathf.Clamp01(elapsed / duration);

            float s = 1f;

            if (scaleCurve != null) {
                s = scaleCurve.Evaluate(t);
            }

            tr.localScale = new Vector3(s, s, s);

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    public static IEnumerator ScaleToGameObject(GameObject go, AnimationCurve scaleCurve, Vector3 targetScale, float duration) {
        // targetScale is multiplied by the curve value, so a curve from 0 to 1 grows the object
        // from nothing to targetScale. A null curve exits at once without changing the scale.
        Transform tr = go.transform;

        float elapsed = 0f;
        while (true) {
            if (tr == null || scaleCurve == null)
                yield break;

            float t = Mathf.Clamp01(elapsed / duration);

            float s = 1f;

            if (scaleCurve != null) {
                s = scaleCurve.Evaluate(t);
            }

            tr.localScale = new Vector3(targetScale.x * s, targetScale.y * s, targetScale.z * s);

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    public static IEnumerator ScaleToTransform(Transform tr, AnimationCurve scaleCurve, Vector3 startScale, Vector3 targetScale, float duration) {
        // Vector3.Lerp clamps s, so the scale stays between startScale and targetScale.
        float elapsed = 0f;
        while (true) {
            if (tr == null || scaleCurve == null)
                yield break;

            float t = Mathf.Clamp01(elapsed / duration);

            float s = 1f;

            if (scaleCurve != null) {
                s = scaleCurve.Evaluate(t);
            }

            tr.localScale = Vector3.Lerp(startScale, targetScale, s);

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    public static IEnumerator AnimateColor(Material material, Color color, float duration, AnimationCurve flashCurve) {
        // material.color is the _Color property. The curve sets the blend toward color each frame,
        // and the original color is restored at the end whatever the curve's last value.
        Color origColor = material.color;

        float elapsed = 0f;

        while (true) {
            float t = Mathf.Clamp01(elapsed / duration);

            float ct = flashCurve.Evaluate(t);

            Color currentColor = Color.Lerp(origColor, color, ct);
            material.color = currentColor;

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }

        material.color = origColor;
    }

    public static IEnumerator AnimateColor(Material material, Color fromColor, Color toColor, float duration, AnimationCurve flashCurve) {
        // The material ends at fromColor, not toColor, because fromColor is written back after the
        // loop.
        float elapsed = 0f;

        while (true) {
            float t = Mathf.Clamp01(elapsed / duration);

            float ct = flashCurve.Evaluate(t);

            Color currentColor = Color.Lerp(fromColor, toColor, ct);
            material.color = currentColor;

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }

        material.color = fromColor;
    }

    /// <summary>
    /// Animate alpha of material.
    /// </summary>
    public static IEnumerator FadeAlpha(Material material, float duration, float alpha = 0f) {
        // Linear in time, with no curve, and it ends with alpha set exactly to the requested
        // value.
        if (material == null || !material.HasProperty("_Color"))
            yield break;

        Color origColor = material.color;
        Color toColor = origColor;
        toColor.a = alpha;

        float elapsed = 0f;

        while (true) {
            if (material == null)
                yield break;

            float t = Mathf.Clamp01(elapsed / duration);

            Color currentColor = Color.Lerp(origColor, toColor, t);
            material.color = currentColor;

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }

        material.color = toColor;
    }

    /// <summary>
    /// Animate alpha of a material's tint color.
    /// </summary>
    public static IEnumerator FadeTint(Material material, float duration) {
        // The same linear fade as FadeAlpha, applied to _TintColor and always ending at alpha 0.
        if (material == null || !material.HasProperty("_TintColor")) {
            Debug.Log("Material doesnt have tint color!");
            yield break;
        }

        Color origColor = material.GetColor("_TintColor");
        Color toColor = origColor;
        toColor.a = 0;

        float elapsed = 0f;

        while (true) {
            if (material == null)
                yield break;

            float t = Mathf.Clamp01(elapsed / duration);

            Color currentColor = Color.Lerp(origColor, toColor, t);
            material.SetColor("_TintColor", currentColor);

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }

        material.SetColor("_TintColor", toColor);
    }

    public static IEnumerator HighlightObject(GameObject go, Color color, float duration, AnimationCurve flashCurve, bool destroyAfter = false) {
        var renderer = go.GetComponent<Renderer>();

        if (renderer == null)
            yield break;

        // renderer.material gives this renderer its own material instance, so objects sharing the
        // original material are not tinted.
        Material material = renderer.material;

        Color origColor = material.color;

        float elapsed = 0f;
        while (true) {
            float t = Mathf.Clamp01(elapsed / duration);

            float ct = flashCurve.Evaluate(t);

            Color currentColor = Color.Lerp(origColor, color, ct);
            material.color = currentColor;

            if (t >= 1f)
                break;

            yield return null;

            elapsed += Time.deltaTime;
        }

        material.color = origColor;

        if (destroyAfter)
            GameObject.Destroy(go);
    }

    public static float FitSpriteToScreen(SpriteRenderer sr) {
        GameObject go = sr.gameObject;

        // The new uniform scale makes the sprite's width equal the main camera's visible width,
        // and the return value is the scaled height. Example: orthographicSize 5 gives a height of
        // 10, and a 2000×1000 screen gives a width of 20. A sprite 10 wide and 6 high then gets
        // scale 2 and returns 12.
        go.transform.localScale = Vector2.one;

        // Get width and height of the sprite sr
        float width = sr.sprite.bounds.size.x;
        float height = sr.sprite.bounds.size.y;

        // orthographic_Camera_Size * aspect_Ratio gives you screen width in positive unit.   
        float screenRatio = (float)Screen.width / (float)Screen.height;

        float orthoHeight = Camera.main.orthographicSize * 2;

        float scale = (orthoHeight * screenRatio) / width;

        go.transform.localScale = new Vector3(scale, scale, 1);

        return height * scale;
    }

    /// <summary>
    /// Scales a bounds object to fit the entire screen.
    /// </summary>
    public static float FitBoundsToScreen(ref Bounds bounds) {
        // Get width of the bounds
        float width = bounds.size.x;

        // orthographic_Camera_Size * aspect_Ratio gives you screen width in positive unit.   
        float screenRatio = (float)Screen.width / (float)Screen.height;
        // Only the size is scaled, so the center stays in place, and bounds.size.x then equals the
        // visible width.
        float orthoHeight = Camera.main.orthographicSize * 2;

        float scale = (orthoHeight * screenRatio) / width;

        bounds.size *= scale;

        return scale;
    }

    public static bool FindCenterOfGravity(Transform tr, out Vector3 cog) {
        // A renderer on tr itself is used on its own, ignoring children. Otherwise the result is
        // the unweighted average of the bounds centers of active renderers below tr. With none
        // found, it returns false and cog is zero.
        var r = tr.GetComponent<Renderer>();

        if (r != null) {
            var bounds = r.bounds;
            cog = bounds.center;
            return true;
        }

        cog = Vector3.zero;
        int count = 0;

        foreach (Renderer rr in FindActiveRenderersRecursively<Renderer>(tr.gameObject)) {
            cog += rr.bounds.center;
            count++;
        }

        if (count > 0) {
            cog *= (1f / count);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Instantiate a prefab and relink the shaders of all its materials
    /// by looking them up again by name.
    /// </summary>
    public static GameObject InstantiateGoAndLinkShader(GameObject prefab, Vector3 position) {
        GameObject go = GameObject.Instantiate(prefab, position, Quaternion.identity);

        // Each material instance has its shader replaced by the one Shader.Find returns for the
        // same name.
        var renderers = go.GetComponentsInChildren<Renderer>();

        foreach (var renderer in renderers) {
            foreach (var mat in renderer.materials) {
                Debug.Log("Relinking shader (" + mat.shader.name + ") to material (" + mat.name + ")");
                mat.shader = Shader.Find(mat.shader.name);
            }
        }

        return go;
    }

    // return the renderers of the object and, recursively, of its active children
    public static IEnumerable<T> FindActiveRenderersRecursively<T>(GameObject go) where T : Renderer {
        // Breadth-first, with the list used as a queue: the front is read, its children appended,
        // then the front removed. Objects whose activeSelf is false are skipped along with their
        // whole subtree. Only the first T on each object is yielded, lazily as the caller
        // enumerates.
        var gameObjects = new LinkedList<GameObject>();
        gameObjects.AddLast(go);

        while (gameObjects.Count > 0) {
            go = gameObjects.First.Value;

            if (go.activeSelf) {
                T renderer = go.GetComponent<T>();

                if (renderer != null) {
                    yield return renderer;
                }

                int n = go.transform.childCount;
                for (int i = 0; i < n; i++) {
                    Transform child = go.transform.GetChild(i);
                    gameObjects.AddLast(child.gameObject);
                }
            }

            gameObjects.RemoveFirst();
        }
    }

    public static string IEnumerableToString<T>(IEnumerable<T> enumerable) {
        var builder = new StringBuilder();
        // Every element is followed by ", ", the last included, so [1, 2] gives "1, 2, " and an
        // empty sequence gives "".
        var e = enumerable.GetEnumerator();

        while (e.MoveNext()) {
            builder.Append(e.Current.ToString());
            builder.Append(", ");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Returns the magnitude of the most important time measure.
    /// </summary>
    /// <param name="ts">Timespan.</param>
    public static string TimeSpanToString(TimeSpan ts) {
        // Shows the first nonzero unit and the one below it. For example, 1 day 3 hours 20 minutes
        // gives "1d 3h" and 5 minutes 7 seconds gives "5m 7s". Negative spans fall through to the
        // seconds format.
        if (ts.Days > 0)
            return String.Format("{0:d}d {1:d}h", ts.Days, ts.Hours);

        if (ts.Hours > 0)
            return String.Format("{0:d}h {1:d}m", ts.Hours, ts.Minutes);

        if (ts.Minutes > 0)
            return String.Format("{0:d}m {1:d}s", ts.Minutes, ts.Seconds);

        return String.Format("{0:d}s", ts.Seconds);
    }

    public static T ParseEnum<T>(string str, T defaultValue) {
        // IsDefined with a string matches declared names exactly, including case, so numeric
        // strings or other casing return defaultValue with a warning. T must be an enum type or
        // IsDefined throws.
        if (string.IsNullOrEmpty(str))
            return defaultValue;

        if (!Enum.IsDefined(typeof(T), str)) {
            Debug.LogWarningFormat("Could not find defined enum '{0}' for type {1}", str, typeof(T));
            return defaultValue;
        }
        return (T)Enum.Parse(typeof(T), str);
    }
}
