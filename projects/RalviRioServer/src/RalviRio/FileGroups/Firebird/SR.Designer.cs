#nullable disable
using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

#nullable enable
namespace RalviRio.FileGroups.Firebird
{
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
  internal sealed class SR
  {
    public static CultureInfo Culture
    {
      get => SR.ResourceAccessor.Culture;
      set => SR.ResourceAccessor.Culture = value;
    }

    public static string FileGroupContentDirectoryNotFound(string directoryName)
    {
      return SR.ResourceAccessor.GetString(nameof (FileGroupContentDirectoryNotFound), new object[1]
      {
        (object) directoryName
      });
    }

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class ResourceAccessor
    {
      private static ResourceManager resourceManager = new ResourceManager("RalviRio.FileGroups.Firebird.SR", typeof (SR).Assembly);
      private static CultureInfo _culture = (CultureInfo) null;
      public const string FileGroupContentDirectoryNotFound = "FileGroupContentDirectoryNotFound";

      public ResourceAccessor()
      {
      }

      public static CultureInfo Culture
      {
        get => SR.ResourceAccessor._culture;
        set => SR.ResourceAccessor._culture = value;
      }

      public static string GetString(string key)
      {
        return SR.ResourceAccessor.resourceManager.GetString(key, SR.ResourceAccessor._culture);
      }

      public static string GetString(string key, object[] args)
      {
        return string.Format(SR.ResourceAccessor.resourceManager.GetString(key, SR.ResourceAccessor._culture), args);
      }
    }
  }
}
