using System;
using System.Linq;
using FileHelpers;
using ObleVex.Base;

namespace ObleVex.Skeleton.Sklxt
{
  #region FrameContainer
  /// <summary>
  /// Frame container.
  /// </summary>
  [IgnoreFirstAttribute(37)]
  [IgnoreCommentedLinesAttribute("#")]
  [DelimitedRecordAttribute("\t")]
  internal sealed class FrameContainer 
  {
    /// <summary>
    /// The frame string.
    /// </summary>
    public string FrameString;

    /// <summary>
    /// The index of this scanner frame. 
    /// </summary>
    public int Index;

    /// <summary>
    /// The timestamp in tycks of when this skeleton frame  was acquired.
    /// </summary>
    public long TimeStamp;

    /// <summary>
    /// The count of tracked bodies in this frame.
    /// </summary>
    public int UserCount;

    /// <summary>
    /// The floor clip plane of this skeleton frame.
    /// </summary>
    [FieldConverter(typeof(FloorConverter))]
    public float[] Floor;
  }
  #endregion

  #region IOxtensions
  /// <summary>
  /// Helper methods to marshall <see cref="Skeleton"/> objects.
  /// </summary>
  internal static class IOxtensions 
  {
    /// <summary>
    /// Converts the specified Skeleton object into a container only compoes of basic (IO friendly types).
    /// </summary>
    /// <returns>The container.</returns>
    /// <param name="frame">Frame.</param>
    internal static FrameContainer ToContainer(this SkeletonFrame frame)  
    {
      return new FrameContainer()
      {
        FrameString = "Frame", //VERY STUPID, ReorderField, IgnoreFirst are just
        Index = frame.Index, //not working, so we use this approach
        TimeStamp = frame.RelativeTime.Ticks,
        UserCount = frame.UserCount,
        Floor = new float[] {frame.Floor.X, frame.Floor.Y, frame.Floor.Z, frame.Floor.W}
      };
    }

    internal static float[] ToFloats(this SkeletonJoint joint)
    {
      return new float[]
      {
        joint.Confidence,
        joint.Position.X,
        joint.Position.Y,
        joint.Position.Z,
        joint.Rotation.X,
        joint.Rotation.Y,
        joint.Rotation.Z,
        joint.Rotation.W
      };
    }

    internal static float[] ToFloats(this Microsoft.Kinect.CameraSpacePoint joint)
    {
      return new float[] { joint.X, joint.Y, joint.Z };
    }

    internal static float[] ToFloats(this Microsoft.Kinect.Joint joint)
    {
      return new float[] { 
        joint.Position.X, 
        joint.Position.Y, 
        joint.Position.Z,
        (int)joint.TrackingState * .5f
      };
    }

    internal static float[] ToFloats(this Microsoft.Kinect.Vector4 joint)
    {
      return new float[] { joint.X, joint.Y, joint.Z, joint.W };
    }


    /// <summary>
    /// Converts the specified Skeleton object into a container only compoes of basic (IO friendly types).
    /// </summary>
    /// <returns>The container.</returns>
    /// <param name="skeleton">Skeleton.</param>
    internal static SkeletonContainer ToContainer(this Skeleton skeleton) 
    {
      return new SkeletonContainer()
      {
        ID = skeleton.ID,
        State = skeleton.State,
        LeanState = new float[] { (int)skeleton.LeanTrackingState, skeleton.Lean.X, skeleton.Lean.Y },

        SpineBase = skeleton[0],
        SpineMid = skeleton[1],
        Neck = skeleton[2],
        Head = skeleton[3],
        ShoulderLeft = skeleton[4],
        ElbowLeft = skeleton[5],
        WristLeft = skeleton[6],
        HandLeft = skeleton[7],
        ShoulderRight = skeleton[8],
        ElbowRight = skeleton[9],
        WristRight = skeleton[10],
        HandRight = skeleton[11],
        HipLeft = skeleton[12],
        KneeLeft = skeleton[13],
        AnkleLeft = skeleton[14],
        FootLeft = skeleton[15],
        HipRight = skeleton[16],
        KneeRight = skeleton[17],
        AnkleRight = skeleton[18],
        FootRight = skeleton[19],
        SpineShoulder = skeleton[20],
        HandTipLeft = skeleton[21],
        ThumbLeft = skeleton[22],
        HandTipRight = skeleton[23],
        ThumbRight = skeleton[24]
      };
    }
  }
  #endregion
}
