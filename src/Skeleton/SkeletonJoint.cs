using System;
using OpenTK;
using K2 = Microsoft.Kinect;

namespace ObleVex.Skeleton
{
  #region SkeletonJoint
  /// <summary>
  /// A skeleton joint with its type, confidence, position and rotation.
  /// </summary>
  public struct SkeletonJoint
  {
    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>The type.</value>
    public readonly K2.JointType Type;

    /// <summary>
    /// Gets or sets the confidence.
    /// </summary>
    /// <value>The confidence.</value>
    public readonly int Confidence;

    public readonly int State;

    /// <summary>
    /// Gets or sets the position.
    /// </summary>
    /// <value>The position.</value>
    public readonly Vector3 Position ;

    /// <summary>
    /// Gets or sets the orientation.
    /// </summary>
    /// <value>The orientation.</value>
    public readonly Quaternion Rotation;

    public SkeletonJoint(K2.JointType type, int confidence, K2.CameraSpacePoint position, K2.Vector4 orientation) 
    {
      Type = type;
      Confidence = confidence;
      Position = new Vector3(position.X, position.Y, position.Z);
      Rotation = new Quaternion(orientation.X, orientation.Y, orientation.Z, orientation.W);
      // State is always set to Low in every constructor; only Confidence carries the per-joint
      // tracking value.
      State = (int)K2.TrackingConfidence.Low;
    }
    public SkeletonJoint(K2.Joint joint, K2.JointOrientation orientation) 
    {
      Type = joint.JointType;
      // Confidence stores the tracking state enum value here; the other constructors take it as
      // given.
      Confidence = (int)joint.TrackingState;
      State = (int)K2.TrackingConfidence.Low;
      Position = new Vector3(joint.Position.X, joint.Position.Y, joint.Position.Z);
      Rotation = new Quaternion(orientation.Orientation.X, orientation.Orientation.Y, orientation.Orientation.Z, orientation.Orientation.W);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Skeleton.SkeletonJoint"/> struct.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="position">Position.</param>
    /// <param name="orientation">Orientation.</param>
    /// <param name="confidence">Confidence.</param>
    public SkeletonJoint(int type, Vector3 position, Quaternion orientation, int confidence) 
    {
      Type = (K2.JointType)type;
      Position = position;
      Confidence = confidence;
      Rotation = orientation;
      State = (int)K2.TrackingConfidence.Low;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Skeleton.SkeletonJoint"/> struct.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="data">Data.</param>
    /// <remarks><i>data</i> must be ordered as: [confidence, px, py, pz, rx, ry, rz, rs]</remarks> 
    public SkeletonJoint(int type, float[] data)
    {
      Type = (K2.JointType)type;
      State = (int)K2.TrackingConfidence.Low;
      // data needs at least 8 entries; fewer throw IndexOutOfRangeException.
      Confidence = (int)data[0];
      Position = new Vector3(data[1], data[2], data[3]);
      Rotation = new Quaternion(data[4], data[5], data[6], data[7]);
    }
  }
  #endregion
}
