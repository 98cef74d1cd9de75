/*
 * Declares an empty class in the face namespace, holding no members.
 */
namespace ObleVex.Face
{
  /// <summary>
  /// Without an access modifier the class is internal to its assembly.
  /// </summary>
  class Enums
  {
  }
}
