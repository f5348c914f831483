/*
 * Keeps an int as its decimal characters joined by a separator string, and rebuilds it by
 * splitting on that separator and parsing. Each operator unwraps both operands, computes in int
 * and wraps the result in a new instance.
 */
using System;
using System.Linq;

namespace UnityFramework.Helpers
{
  public sealed class SecureNumber
  {
    private const string Separator = "-,";

    private readonly string _value;

    public SecureNumber(int value)
    {
      var chars = value.ToString().ToCharArray();
      // For example, -42 gives "--,4-,2": the minus sign becomes its own piece.
      _value = string.Join(Separator, chars.Select(c => c.ToString()).ToArray());
    }

    public int GetValue()
    {
      var chars = _value.Split(new string[] { Separator }, StringSplitOptions.None);
      // Splitting "--,4-,2" yields "-", "4", "2", which join back to "-42".
      return int.Parse(string.Join("", chars));
    }

    public override string ToString()
    {
      return GetValue().ToString();
    }

    public static SecureNumber operator +(SecureNumber n1, SecureNumber n2)
    {
      return new SecureNumber(n1.GetValue() + n2.GetValue());
    }

    public static SecureNumber operator -(SecureNumber n1, SecureNumber n2)
    {
      return new SecureNumber(n1.GetValue() - n2.GetValue());
    }

    public static SecureNumber operator *(SecureNumber n1, SecureNumber n2)
    {
      return new SecureNumber(n1.GetValue() * n2.GetValue());
    }

    public static SecureNumber operator /(SecureNumber n1, SecureNumber n2)
    {
      // A divisor of zero throws DivideByZeroException from the int division.
      return new SecureNumber(n1.GetValue() / n2.GetValue());
    }

    public static implicit operator int(SecureNumber n)
    {
      return n.GetValue();
    }
  }
}
