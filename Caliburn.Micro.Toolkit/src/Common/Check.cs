/*
 * Equality helpers that the property-update methods use to skip assignments that change nothing.
 */
namespace Caliburn.Micro.Toolkit.Common
{
  internal static class Check
  {
    public static bool IsReferenceEqual<T>(T lhs, T rhs) where T : class
    {
      // Despite the name, this compares through lhs.Equals, so an overridden Equals decides; two
      // nulls count as equal and one null as unequal.
      return (Equals(lhs, null) && Equals(rhs, null)) || (!Equals(lhs, null) && !Equals(rhs, null) && lhs.Equals(rhs));
    }

    public static bool IsValueEqual<T>(T lhs, T rhs)
    {
      return lhs.Equals(rhs);
    }

    public static bool IsStringEqual(string lhs, string rhs)
    {
      if (lhs != null && rhs != null)
        return lhs.Equals(rhs);
      return lhs == null && rhs == null;
    }
  }
}
