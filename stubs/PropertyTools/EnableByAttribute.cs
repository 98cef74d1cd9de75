// Stand-in for PropertyTools.DataAnnotations.EnableByAttribute from the PropertyTools package,
// which is not served. It only marks a property as enabled by another one for a property grid.
using System;

namespace PropertyTools.DataAnnotations
{
  /// <summary>
  /// Names the boolean property that enables the marked property in a property grid.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class EnableByAttribute : Attribute
  {
    public EnableByAttribute(string propertyName)
    {
      PropertyName = propertyName;
    }

    public string PropertyName { get; private set; }
  }
}
