/*
 * Looks up display text for an enum value under resource key ENUM_SubType_ plus its name, falling
 * back to the bare name when empty.
 */
using Obnenex.SA.ArcsDriver.Common.Properties;
using System;
using System.Text;

namespace Obnenex.SA.ArcsDriver.Common
{
  public static class EnumConvert
  {
    public static string ToHumanReadable(Enum type)
    {
      string hr = Resources.ResourceManager.GetString(string.Format("ENUM_SubType_{0}", type));
      if (!string.IsNullOrEmpty(hr))
      {
        return hr;
      }

      return type.ToString();
    }
  }
}
