using System;
using System.Linq;

namespace UnityFramework.Helpers
{
  public sealed class SecureNumber
  {
    private const string Seed = "-,";

    private readonly string _value;

    public SecureNumber(int value)
    {
      var chars = value.ToString().ToCharArray();
      _value = string.Join(Seed, chars.Select(c => c.ToString()).ToArray());
    }

    public int GetValue()
    {
      var chars = _value.Split(new string[] { Seed }, StringSplitOptions.None);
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
      return new SecureNumber(n1.GetValue() / n2.GetValue());
    }

    public static implicit operator int(SecureNumber n)
    {
      return n.GetValue();
    }
  }
}
