using Microsoft.Kinect;
using System.Windows;
using ObleVex.Skeleton;

namespace ObleVex.Base
{
  /// <summary>
  /// Helper static extension methods.
  /// </summary>
  public static class Kinect2
  {
    /// <summary>
    /// Tries to convert a joint to its camera space representation.
    /// </summary>
    /// <param name="joint">The joint to ask.</param>
    /// <returns>The <see cref="CameraSpacePoint"/> representation of this joint.</returns>
    public static CameraSpacePoint ToCamera(this SkeletonJoint joint)
    { 
      // Copies the joint position axis for axis, without any coordinate mapping.
      return new CameraSpacePoint { X = joint.Position.X, Y = joint.Position.Y, Z = joint.Position.Z };
    }

    /// <summary>
    /// Tries to convert a depth space to its <see cref="Point"/> representation.
    /// </summary>
    /// <param name="point">The point to ask.</param>
    /// <returns>The <see cref="Point"/> representation.</returns>
    public static Point ToPoint(this DepthSpacePoint point)
    {
      // Widens the float depth coordinates to WPF double precision.
      return new Point(point.X, point.Y);
    }
  }
}
