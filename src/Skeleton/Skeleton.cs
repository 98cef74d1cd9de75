using System.Linq;
using ObleVex.Skeleton.Sklxt;
using K2 = Microsoft.Kinect;

namespace ObleVex.Skeleton
{
  /// <summary>
  /// A tracked person: its state, lean and 25 joints in <see cref="Joint"/> order.
  /// </summary>
  public sealed class Skeleton
  {
    readonly SkeletonJoint[] joints;

    internal Skeleton(ulong id, TrackingState state, K2.TrackingState leanTrackingState, K2.PointF lean, SkeletonJoint[] joints)
    {
      ID = id;
      State = state;
      LeanTrackingState = leanTrackingState;
      Lean = lean;
      this.joints = joints;
    }

    /// <summary>
    /// Copies a sensor body, whose data the sensor overwrites with every frame.
    /// </summary>
    public Skeleton(K2.Body body)
      : this(body.TrackingId, body.IsTracked ? TrackingState.Tracked : TrackingState.NotTracked, body.LeanTrackingState, body.Lean,
             Enumerable.Range(0, (int)Joint.Kinect2Count)
               .Select(i => new SkeletonJoint(body.Joints[(K2.JointType)i], body.JointOrientations[(K2.JointType)i]))
               .ToArray())
    {
    }

    /// <summary>
    /// The tracking id of the body.
    /// </summary>
    public ulong ID { get; private set; }

    public TrackingState State { get; private set; }

    public K2.TrackingState LeanTrackingState { get; private set; }

    public K2.PointF Lean { get; private set; }

    /// <summary>
    /// Gets a joint, by its number 0-24, as [confidence, px, py, pz, rx, ry, rz, rw].
    /// </summary>
    public float[] this[int joint]
    {
      get { return joints[joint].ToFloats(); }
    }
  }
}
