using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FileHelpers;
using K2 = Microsoft.Kinect;

namespace ObleVex.Skeleton.Sklxt
{
  #region SkeletonContainer
  /// <summary>
  /// One skeleton as a detail line of a .sklxt frame: each list field holds space-separated
  /// values in one tab-separated column.
  /// </summary>
  [DelimitedRecord("\t")]
  internal sealed class SkeletonContainer
  {
    public ulong ID;

    public TrackingState State;

    /// <summary>
    /// The lean tracking state, then lean X and Y.
    /// </summary>
    [FieldConverter(typeof(FloatsConverter))]
    public IReadOnlyList<float> LeanState;

    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> SpineBase;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> SpineMid;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> Neck;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> Head;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> ShoulderLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> ElbowLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> WristLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> HandLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> ShoulderRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> ElbowRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> WristRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> HandRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> HipLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> KneeLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> AnkleLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> FootLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> HipRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> KneeRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> AnkleRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> FootRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> SpineShoulder;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> HandTipLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> ThumbLeft;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> HandTipRight;
    [FieldConverter(typeof(FloatsConverter))] public IReadOnlyList<float> ThumbRight;

    /// <summary>
    /// Converts this container back into a skeleton.
    /// </summary>
    internal Skeleton ToSkeleton()
    {
      var joints = new[]
      {
        SpineBase, SpineMid, Neck, Head, ShoulderLeft, ElbowLeft, WristLeft, HandLeft, ShoulderRight, ElbowRight,
        WristRight, HandRight, HipLeft, KneeLeft, AnkleLeft, FootLeft, HipRight, KneeRight, AnkleRight, FootRight,
        SpineShoulder, HandTipLeft, ThumbLeft, HandTipRight, ThumbRight
      };
      return new Skeleton(
        ID,
        State,
        (K2.TrackingState)(int)LeanState[0],
        new K2.PointF { X = LeanState[1], Y = LeanState[2] },
        joints.Select((joint, type) => new SkeletonJoint(type, joint.ToArray())).ToArray());
    }
  }
  #endregion

  #region Converters
  /// <summary>
  /// Converts a list of floats to and from its space-separated values, written so that they read
  /// back exactly whatever the culture.
  /// </summary>
  internal sealed class FloatsConverter : ConverterBase
  {
    public override object StringToField(string from)
    {
      return from.Split(' ').Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
    }

    public override string FieldToString(object from)
    {
      return string.Join(" ", ((IEnumerable<float>)from).Select(value => value.ToString("R", CultureInfo.InvariantCulture)));
    }
  }

  /// <summary>
  /// Converts one value of the floor plane: FileHelpers hands the last, array-typed field of a
  /// record to its converter one element at a time.
  /// </summary>
  internal sealed class FloorConverter : ConverterBase
  {
    public override object StringToField(string from)
    {
      return float.Parse(from, CultureInfo.InvariantCulture);
    }

    public override string FieldToString(object from)
    {
      return ((float)from).ToString("R", CultureInfo.InvariantCulture);
    }
  }
  #endregion
}
