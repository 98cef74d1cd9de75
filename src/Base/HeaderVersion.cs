/*
 * Header format versions; First is 0 because it follows Invalid = -1.
 */
namespace ObleVex.Base
{
    public enum HeaderVersion
    {
        Invalid = -1,

        First
    }
}
