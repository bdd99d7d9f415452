/*
 * Serves web file contents from a static dictionary keyed by relative path, through a lookup and
 * an existence check. Helpers gzip a byte array in memory and, for .js and .css files, rewrite
 * every pt length to px.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using RalviRio.Common;
using RalviRio.Main.Common;

namespace RalviRio.Web
{
  public static class WebFileSystem
  {
    private static Dictionary<string, byte[]> gWebFilesContent;

    private static byte[] GetGZipped(byte[] sourceData)
    {
      using (var sourceStream = new MemoryStream(sourceData))
      {
        using (var destinationStream = new MemoryStream())
        {
          // leaveOpen true keeps destinationStream usable after this stream is disposed. Disposing
          // it first writes the final compressed block before ToArray runs.
          using (var destinationGZipStream = new GZipStream(destinationStream, CompressionMode.Compress, true))
          {
            MSStreamHelpers.Stream_CopyToStream(sourceStream, destinationGZipStream);
          }
          return destinationStream.ToArray();
        }
      }
    }

    private static byte[] GetBytes(string fileKey, byte[] sourceData)
    {
      // Extensions match case-sensitively, so .JS or .CSS files pass through unchanged.
      if (fileKey.EndsWith(".js", StringComparison.Ordinal) || fileKey.EndsWith(".css", StringComparison.Ordinal))
      {
        string text = Encoding.UTF8.GetString(sourceData);
        // Converts at 96/72 px per pt and rounds to four decimals; for example, 10pt becomes
        // 13.3333px.
        text = Regex.Replace(text, @"(\d+(\.\d+)?)pt", new MatchEvaluator(delegate(Match m)
        {
          var num = decimal.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
          decimal scalingFactor = 1;
          return decimal.Round(num*scalingFactor*96.0m/72.0m, 4).ToString(CultureInfo.InvariantCulture) + "px";
        }));
        return Encoding.UTF8.GetBytes(text);
      }
      else
        return sourceData;
    }

    public static byte[] Get(string relPath)
    {
      // An unknown path throws KeyNotFoundException; DoesWebItemExists checks the same key first.
      return gWebFilesContent[relPath];
    }

    public static bool DoesWebItemExists(string relPath)
    {
      return gWebFilesContent.ContainsKey(relPath);
    }
  }
}
