/*
 * Lays rectangles out in rows across the screen, and supplies lists of FluxyTarget to callers
 * through the abstract GetTargets. The detector finds colliders inside a box around its transform
 * on each call, wraps each one in a new FluxyTarget and scores it. The gatherer collects
 * FluxyTarget components from the children of a chosen parent and keeps its list between calls.
 * Both build their list lazily when GetTargets runs before Awake or after OnValidate has cleared
 * it. Both hand back the same list instance each time, so a caller's reference changes on the next
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fluxy
{
  #region Packing

  public static class RectPacking
  {
    /// <summary>
    /// Orders rectangles by height (w) descending, then by width (z) descending. For heights 10 and
    /// 30, Sign(30 - 10) = 1, so the 30-tall one sorts first; equal sizes return 0.
    /// </summary>
    private class RectComparer : IComparer<Vector4>
    {
      public int Compare(Vector4 a, Vector4 b)
      {
        return a.w != b.w ? Mathf.RoundToInt(Mathf.Sign(b.w - a.w)) :
               a.z != b.z ? Mathf.RoundToInt(Mathf.Sign(b.z - a.z)) :
               0;
      }
    }

    /// <summary>
    /// Reads each width from z and height from w, and writes its position into x and y for
    /// rects[first .. first + length). Tallest rectangles are placed first, so each row's first
    /// entry sets the row height. The margin is added to every width and height and is also the
    /// start offset. Only the width is checked, so rows can pass below the screen height.
    /// </summary>
    public static Vector2 Pack(Vector4[] rects, int[] indices, int first, int length, int margin)
    {
      Array.Sort<int>(indices, first, length);
      // Reorders indices in step with rects, so indices[first + i] moves together with rects[first
      // + i].
      Array.Sort<Vector4, int>(rects, indices, first, length, new RectComparer());

      // The screen width is the wrapping limit for every row.
      var wmax = Screen.width;
      var hmax = Screen.height;
      var xy = new Vector2(margin, margin);
      var rowHeight = 0f;

      for (var i = 0; i < length; i++)
      {
        var r = rects[first + i];
        var w = r.z + margin;
        var h = r.w + margin;

        // A rectangle that would pass the screen width starts a new row at x = margin. With margin
        // 2, width 100 and two rectangles 60 wide, the first goes at x = 2. The second would end
        // at 2 + 62 + 62 = 126, so it wraps. The new row starts below the tallest rectangle of the
        // row above.
        if (xy.x + w > wmax)
        {
          xy.x = margin;
          xy.y += rowHeight;
          rowHeight = 0;
        }

        // The row height includes the margin, so the next row starts a margin below the tallest
        // rectangle.
        rowHeight = Mathf.Max(rowHeight, h);

        r.x = xy.x;
        r.y = xy.y;

        rects[first + i] = r;
        xy.x += w;
      }

      // Returns the screen size used for wrapping, not the area the rows actually filled.
      return new Vector2(wmax, hmax);
    }
  }
  #endregion Packing

  #region Detectors

  /// <summary>
  /// Base class for components that report targets; callers get the list only through GetTargets.
  /// </summary>
  public abstract class FluxyTargetProvider : MonoBehaviour
  {
    public abstract List<FluxyTarget> GetTargets();
  }

  [AddComponentMenu("Physics/FluXY/TargetProviders/Target Detector", 800)]
  public class FluxyTargetDetector : FluxyTargetProvider
  {
    /// <summary>
    /// Full size of the query box centred on the transform. Bounds halves it into extents for the
    /// overlap call.
    /// </summary>
    public Vector3 size;
    /// <summary>
    /// Length of the overlap buffer. Colliders beyond this count are not reported.
    /// </summary>
    public int maxColliders = 100;
    public LayerMask layers;

    private Collider[] colliders;
    private List<FluxyTarget> targets;

    /// <summary>
    /// Dropping the buffer makes the next GetTargets allocate one with the current maxColliders.
    /// </summary>
    public void OnValidate()
    {
      colliders = null;
    }

    public void Awake()
    {
      colliders = new Collider[maxColliders];
      targets = new List<FluxyTarget>();
    }

    /// <summary>
    /// Each call clears the shared list and refills it with a fresh FluxyTarget for every collider
    /// found.
    /// </summary>
    public override List<FluxyTarget> GetTargets()
    {
      if (colliders == null)
        colliders = new Collider[maxColliders];
      if (targets == null)
        targets = new List<FluxyTarget>();

      var area = new Bounds(transform.position, size);
      targets.Clear();
      // The box is rotated with the transform and filtered by layers. The count is at most
      // colliders.Length.
      var count = Physics.OverlapBoxNonAlloc(area.center, area.extents, colliders, transform.rotation, layers);

      for (var i = 0; i < count; i++)
      {
        var collider = colliders[i];
        if (collider == null)
          continue;

        var target = new FluxyTarget();
        target.collider = collider;
        // Each factor is the area's half-size on one axis, squared, times the squared length of
        // the collider's extents.
        var projectedWidth = area.extents.x * area.extents.x * collider.bounds.extents.sqrMagnitude;
        var projectedDepth = area.extents.z * area.extents.z * collider.bounds.extents.sqrMagnitude;

        // Gives the collider's half-width divided by (area half-width × length of collider
        // extents). With area extents x = z = 2 and collider extents (1, 1, 1), w = 1 / (2 ×
        // 1.732) ≈ 0.289.
        var w = target.collider.bounds.size.x * 0.5f / Mathf.Sqrt(projectedWidth);
        var d = target.collider.bounds.size.z * 0.5f / Mathf.Sqrt(projectedDepth);

        // Larger colliders relative to the box get lower priority. The example above gives d ≈
        // 0.289 too, so priority ≈ 1 - 0.577 = 0.423.
        target.priority = 1 - (w + d);
        targets.Add(target);
      }

      return targets;
    }

    /// <summary>
    /// Draws the query box in the scene view when the object is selected, as lines between its edge
    /// midpoints and face centres.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
      var area = new Bounds(transform.position, size);
      var v0 = area.min;
      var v1 = area.max;

      var outlineColor = new Color(0, 1, 1, 1);
      var faintColor = new Color(0, 1, 1, 0.2f);
      var fainterColor = new Color(0, 1, 1, 0.05f);

      // Three outline rectangles, each a cross-section through the box's middle, one across each
      // axis.
      Gizmos.color = outlineColor;
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v1.z));
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v1.z));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v0.z));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v0.z));

      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, v1.z));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, v1.z));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, v0.z));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, v0.z));

      Gizmos.DrawLine(new Vector3(v0.x, v0.y, (v0.z + v1.z) * 0.5f), new Vector3(v1.x, v0.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, v0.y, (v0.z + v1.z) * 0.5f), new Vector3(v1.x, v1.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, v1.y, (v0.z + v1.z) * 0.5f), new Vector3(v0.x, v1.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v0.x, v1.y, (v0.z + v1.z) * 0.5f), new Vector3(v0.x, v0.y, (v0.z + v1.z) * 0.5f));

      // Faint lines join midpoints of the box's edges to one another.
      Gizmos.color = faintColor;
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3(v1.x, v0.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3(v1.x, v1.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3(v0.x, v1.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3(v0.x, v0.y, (v0.z + v1.z) * 0.5f));

      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, v1.z));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v1.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v1.z));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, v1.z));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v1.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v1.z));

      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, v0.z));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v0.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v0.z));
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, v0.z));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v0.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v0.z));

      // Fainter lines run from edge midpoints to the centres of the box's faces.
      Gizmos.color = fainterColor;
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v0.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v1.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v0.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3(v0.x, (v0.y + v1.y) * 0.5f, v1.z), new Vector3((v0.x + v1.x) * 0.5f, v1.y, (v0.z + v1.z) * 0.5f));

      Gizmos.DrawLine(new Vector3(v0.x, v0.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v0.z));
      Gizmos.DrawLine(new Vector3(v0.x, v0.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v1.z));
      Gizmos.DrawLine(new Vector3(v0.x, v1.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v0.z));
      Gizmos.DrawLine(new Vector3(v0.x, v1.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v1.z));
      Gizmos.DrawLine(new Vector3(v1.x, v1.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v0.z));
      Gizmos.DrawLine(new Vector3(v1.x, v1.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v1.z));
      Gizmos.DrawLine(new Vector3(v1.x, v0.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v0.z));
      Gizmos.DrawLine(new Vector3(v1.x, v0.y, (v0.z + v1.z) * 0.5f), new Vector3((v0.x + v1.x) * 0.5f, (v0.y + v1.y) * 0.5f, v1.z));

      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v0.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v1.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v0.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v1.z), new Vector3(v0.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v0.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v1.y, v1.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v0.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));
      Gizmos.DrawLine(new Vector3((v0.x + v1.x) * 0.5f, v0.y, v1.z), new Vector3(v1.x, (v0.y + v1.y) * 0.5f, (v0.z + v1.z) * 0.5f));

    }
  }

  [AddComponentMenu("Physics/FluXY/TargetProviders/Target Gatherer", 801)]
  public class FluxyTargetGatherer : FluxyTargetProvider
  {
    /// <summary>
    /// Only direct children are checked. With no parent set, no targets are found.
    /// </summary>
    public Transform targetsParent;
    private List<FluxyTarget> targets;

    /// <summary>
    /// Clearing the list makes the next GetTargets rebuild it from every child. That walk goes from
    /// the last child back, so the list ends up in reverse child order.
    /// </summary>
    public void OnValidate()
    {
      targets = null;
    }

    /// <summary>
    /// Collects targets in child order, child 0 first.
    /// </summary>
    public void Awake()
    {
      targets = new List<FluxyTarget>();
      var fCount = targetsParent == null ? 0 : targetsParent.childCount;

      for (var f = 0; f < fCount; f++)
      {
        var go = targetsParent.GetChild(f).gameObject;
        var target = go.GetComponent<FluxyTarget>();

        if (target == null)
          continue;

        targets.Add(target);
      }
    }

    /// <summary>
    /// Entries are only ever added, so a target whose child was removed stays in the list. With
    /// children A, B already listed and C added, the walk adds C, stops at B, and returns A, B, C.
    /// </summary>
    public override List<FluxyTarget> GetTargets()
    {
      if (targets == null)
        targets = new List<FluxyTarget>();

      // Walks down from the last child to pick up the children added since the last call.
      // Children without a FluxyTarget are skipped, and the walk ends at the first target that the
      // list already holds.
      for (var f = targetsParent == null ? 0 : targetsParent.childCount; f > 0; f--)
      {
        var go = targetsParent.GetChild(f - 1).gameObject;
        var target = go.GetComponent<FluxyTarget>();

        if (target == null)
          continue;

        if (targets.Contains(target))
          break;

        targets.Add(target);
      }

      return targets;
    }
  }
  #endregion Detectors
}
