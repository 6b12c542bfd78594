using UnityEngine;

namespace Fluxy
{
  /// <summary>
  /// A target that a FluxyTargetProvider hands on, with the collider it stands for and its priority.
  /// </summary>
  public class FluxyTarget : MonoBehaviour
  {
    public Collider collider;
    public float priority;
  }
}
