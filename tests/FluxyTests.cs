using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Fluxy.Tests
{
  /// <summary>
  /// One class, so that the tests share the stand-in's static screen, physics and console in turn.
  /// </summary>
  public class FluxyTests
  {
    [Fact]
    public void PackPlacesTallestFirstAndStartsRowsBelowTheTallest()
    {
      Screen.width = 120;
      Screen.height = 100;
      var rects = new[] { new Vector4(0, 0, 40, 20), new Vector4(0, 0, 40, 10), new Vector4(0, 0, 40, 30) };
      var indices = new[] { 0, 1, 2 };

      var screen = RectPacking.Pack(rects, indices, 0, 3, 10);

      // With a margin of 10, the tallest rectangle lands at (10, 10) and the next at 10 + 40 + 10
      // = 60. A third at 110 would need 150 > 120, so it starts a row at 10 + 30 + 10 = 50.
      Assert.Equal(new[] { "40x30 at 10,10", "40x20 at 60,10", "40x10 at 10,50" }, rects.Select(r => $"{r.z}x{r.w} at {r.x},{r.y}"));
      // indices is permuted like rects: the first packed rectangle was input 2.
      Assert.Equal(new[] { 2, 0, 1 }, indices);
      Assert.Equal(new Vector2(120, 100), screen);
    }

    [Fact]
    public void DetectorFindsCollidersInTheBoxOnItsLayers()
    {
      var detector = new GameObject("detector").AddComponent<FluxyTargetDetector>();
      detector.transform.position = new Vector3(100, 0, 0);
      detector.size = new Vector3(2, 2, 2);
      detector.layers = 1 << 2;
      AddBox("inside", new Vector3(100, 0, 0), 2);
      // The box spans 100.5 to 101.5, so its gap of 1 from the centre is under the half extents
      // summed.
      AddBox("half inside", new Vector3(101, 0, 0), 2);
      AddBox("outside", new Vector3(105, 0, 0), 2);
      // Layer 3 is not in the mask 1 << 2, so only the layer test rejects this box.
      AddBox("masked out", new Vector3(100, 0, 0), 3);

      var targets = detector.GetTargets();

      Assert.Equal(new[] { "inside", "half inside" }, targets.Select(t => t.collider.gameObject.name));
      // The priority is a float, so it is compared to three decimal places.
      Assert.Equal(-0.155, targets[0].priority, 3);

      // After an edit in the inspector the buffer is allocated again at the new maxColliders.
      detector.maxColliders = 1;
      detector.OnValidate();
      Assert.Single(detector.GetTargets());

      // A provider on an inactive object is asked before its Awake has run.
      var asleep = new GameObject("inactive detector");
      asleep.SetActive(false);
      // With the object inactive, AddComponent defers Awake, so GetTargets must return empty
      // rather than fail.
      Assert.Empty(asleep.AddComponent<FluxyTargetDetector>().GetTargets());
    }

    [Fact]
    public void DetectorGizmoDrawsTheBoxInThreeShadesOfCyan()
    {
      var detector = new GameObject("detector").AddComponent<FluxyTargetDetector>();
      detector.size = new Vector3(2, 2, 2);
      var output = new StringWriter();
      var console = Console.Out;
      // Gizmos.DrawLine writes to standard output, so the output is captured here. The finally
      // block restores it even if drawing throws.
      Console.SetOut(output);
      try
      {
        detector.OnDrawGizmosSelected();
      }
      finally
      {
        Console.SetOut(console);
      }

      var lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
      // 48 = 12 opaque + 12 at alpha 0.2 + 24 at alpha 0.05.
      Assert.Equal(48, lines.Length);
      Assert.Equal("gizmo line (-1, 0, -1) -> (-1, 0, 1) RGBA(0, 1, 1, 1)", lines[0]);
      Assert.Equal(12, lines.Count(l => l.EndsWith("RGBA(0, 1, 1, 1)")));
      Assert.Equal(12, lines.Count(l => l.EndsWith("RGBA(0, 1, 1, 0.2)")));
      Assert.Equal(24, lines.Count(l => l.EndsWith("RGBA(0, 1, 1, 0.05)")));
    }

    [Fact]
    public void GathererGathersEachTargetOnceAndPicksUpNewChildren()
    {
      var parent = new GameObject("parent").transform;
      AddChild(parent, "t0", true);
      AddChild(parent, "none", false);
      AddChild(parent, "t2", true);
      // Added after the children exist, but its Awake runs while targetsParent is still null.
      var gatherer = new GameObject("gatherer").AddComponent<FluxyTargetGatherer>();
      gatherer.targetsParent = parent;

      Assert.Equal(new[] { "t0", "t2" }, Names(gatherer));
      // A repeated call must not list a target twice.
      Assert.Equal(new[] { "t0", "t2" }, Names(gatherer));
      AddChild(parent, "t3", true);
      AddChild(parent, "t4", true);
      Assert.Equal(new[] { "t0", "t2", "t3", "t4" }, Names(gatherer));

      // Awake with targetsParent already set, as when a scene loads.
      gatherer.Awake();
      Assert.Equal(new[] { "t0", "t2", "t3", "t4" }, Names(gatherer));
    }

    private static void AddBox(string name, Vector3 position, int layer)
    {
      var go = new GameObject(name) { layer = layer };
      go.transform.position = position;
      go.AddComponent<BoxCollider>();
    }

    private static void AddChild(Transform parent, string name, bool withTarget)
    {
      var go = new GameObject(name);
      go.transform.SetParent(parent);
      if (withTarget)
        go.AddComponent<FluxyTarget>();
    }

    /// <summary>
    /// Names are sorted, so the assertions do not depend on the order of gathering.
    /// </summary>
    private static string[] Names(FluxyTargetGatherer gatherer) =>
      gatherer.GetTargets().Select(t => t.gameObject.name).OrderBy(n => n).ToArray();
  }
}
