using System;
using Fluxy;
using UnityEngine;

// Does the host's part: creates the objects as a scene would and calls the components as the engine
// and the editor would.
Screen.width = 200;
Screen.height = 150;
var rects = new[] { new Vector4(0, 0, 80, 20), new Vector4(0, 0, 60, 40), new Vector4(0, 0, 70, 10), new Vector4(0, 0, 50, 30) };
var indices = new[] { 0, 1, 2, 3 };
// Pack reorders rects and indices together, so the loop below prints the rectangles in packed
// order, not in input order.
var screen = RectPacking.Pack(rects, indices, 0, rects.Length, 4);
foreach (var r in rects)
  Console.WriteLine($"packed {r.z}x{r.w} at ({r.x}, {r.y})");
Console.WriteLine($"pack returned {screen}");

var detector = new GameObject("detector").AddComponent<FluxyTargetDetector>();
detector.size = new Vector3(2, 2, 2);
detector.layers = 1 << 0;
AddBox("inside", new Vector3(0, 0, 0), 0);
// This box spans 0.5 to 1.5 on x, so it reaches into the 2-wide box around the origin.
AddBox("half inside", new Vector3(1, 0, 0), 0);
AddBox("outside", new Vector3(5, 0, 0), 0);
// Layer 3 gives the bit 1 << 3, which shares nothing with the mask 1, so this box is dropped even
// though it sits at the centre.
AddBox("inside, masked out", new Vector3(0, 0, 0), 3);
foreach (var target in detector.GetTargets())
  Console.WriteLine($"detected {target.collider.gameObject.name}, priority {target.priority}");
detector.OnDrawGizmosSelected();

var parent = new GameObject("targets").transform;
// The gatherer's Awake runs inside AddComponent, before targetsParent is set on the next line.
var gatherer = new GameObject("gatherer").AddComponent<FluxyTargetGatherer>();
gatherer.targetsParent = parent;
AddChild("target 0", true);
AddChild("no target", false);
AddChild("target 1", true);
PrintGathered();
AddChild("target 2", true);
AddChild("target 3", true);
// This call also shows whether the two children added after the first print are picked up.
PrintGathered();

void AddBox(string name, Vector3 position, int layer)
{
  var go = new GameObject(name) { layer = layer };
  go.transform.position = position;
  go.AddComponent<BoxCollider>();
}

void AddChild(string name, bool withTarget)
{
  var go = new GameObject(name);
  go.transform.SetParent(parent);
  if (withTarget)
    go.AddComponent<FluxyTarget>();
}

void PrintGathered()
{
  Console.WriteLine($"gathered {string.Join(", ", gatherer.GetTargets().ConvertAll(t => t.gameObject.name))}");
}
