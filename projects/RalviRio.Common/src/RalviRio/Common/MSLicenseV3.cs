using System;
using System.Runtime.Serialization.Json;
using System.Globalization;
using RalviRio.Common.Utils;
using RalviRio.Core;
#nullable disable

namespace RalviRio.Common
{
   /// <summary>
   /// Represents a license
   /// </summary>
   public sealed class MSLicenseV3 : Utils.FuzzySerializableStringDictionary
   {
      /// <summary>
      /// Type of license, usually <c>"MSL3"</c>
      /// </summary>
      public string LicenseType
      {
         get { return Get("LT"); }
         set { Set("LT", value); }
      }

      /// <summary>
      /// License ID like, e.g. "0000-0000-0000-0000".
      /// </summary>
      public string LicenseID
      {
         get { return Get("LID"); }
         set { Set("LID", value); }
      }

      /// <summary>
      /// Product name, e.g. "RalviRio Server".
      /// </summary>
      public string ProductName
      {
         get { return Get("PN"); }
         set { Set("PN", value); }
      }

      /// <summary>
      /// Product version for which the keys associated with this license are licensed, e.g. "2.4".
      /// </summary>
      public string ProductVersion
      {
         get { return Get("PV"); }
         set { Set("PV", value); }
      }

      /// <summary>
      /// Company or user name of the license owner, e.g. "Some Company".
      /// </summary>
      public string CustomerName
      {
         get { return Get("CN"); }
         set { Set("CN", value); }
      }

      /// <summary>
      /// Max. number of users, or <c>null</c> for unlimited.
      /// </summary>
      public int? MaxNamedUsers
      {
         get { return GetInt("NU"); }
         set { SetInt("NU", value); }
      }

      /// <summary>
      /// First day the license is valid.
      /// See also: <see cref="MaxNamedUsers" />.
      /// </summary>
      public DateTime? ValidFrom
      {
         get { return GetDateTime("VF"); }
         set { SetDateTime("VF", value); }
      }

      /// <summary>
      /// Last day the license is valid. If set, the license is time limited and expires after
      /// this date.
      /// </summary>
      public DateTime? ValidTo
      {
         get { return GetDateTime("VT"); }
         set { SetDateTime("VT", value); }
      }

      /// <summary>
      /// Last day period of support is licensed.
      /// </summary>
      public DateTime? SupportExpiryDate
      {
         get { return GetDateTime("SD"); }
         set { SetDateTime("SD", value); }
      }

      /// <summary>
      /// Type of support, eg "Bronze", "Silver", "Gold".
      /// </summary>
      public string SupportLevel
      {
         get { return Get("SL"); }
         set { Set("SL", value); }
      }

      /// <summary>
      /// Indicates if the license is a limited trial license.
      /// A value of <c>null</c> excludes the attribute.
      /// </summary>
      public bool? IsLimitedTrial
      {
         get
         {
            var value = GetInt("LT");
            if (value == null)
            {
               return null;
            }
            else
            {
               return value == 1;
            }
         }
         set
         {
            if (value == null)
            {
               SetInt("LT", null);
            }
            else if (value.Value)
            {
               SetInt("LT", 1);
            }
            else
            {
               SetInt("LT", 0);
            }
         }
      }

      /// <summary>
      /// Property to compat with older licenses that didn't have the new "LT" attribute.
      /// If "LT" is missing, we can use the ValidTo property to indicate a limited trial
      /// license.
      /// </summary>
      public bool EffectiveIsLimitedTrial
      {
         get
         {
            var value = IsLimitedTrial;
            if (value != null)
            {
               return value.Value;
            }
            else
            {
               return ValidTo != null;
            }
         }
      }

      /// <summary>
      /// If set and not empty, the license is only valid on the computer which has this name.
      /// </summary>
      public string MachineName
      {
         get { return Get("MN"); }
         set { Set("MN", value); }
      }

      /// <summary>
      /// Product key that is validated by using this license.
      /// </summary>
      public string ProductKey
      {
         get { return Get("PK"); }
         set { Set("PK", value); }
      }

      public ProductFeatures Features
      {
         get { return (ProductFeatures)GetInt("FE").GetValueOrDefault(); }
         set { SetInt("FE", (int)value); }
      }

      /// <summary>
      /// A string returning complete license info like the one usualle shown to the user,
      /// i.e. without the signature.
      /// </summary>
      public string DisplayInfo
      {
         get
         {
            var result = new MSLicenseV3();
            result.FromString(ToString());
            result.Remove("$");
            return result.ToString();
         }
      }

      /// <summary>
      /// A string returning important licence info, e.g. to compare licenses, i.e. without the signature and license ID.
      /// </summary>
      public string EqualityInfo
      {
         get
         {
            var result = new MSLicenseV3();
            result.FromString(ToString());
            result.Remove("$");
            result.Remove("LID");
            return result.ToString();
         }
      }

      /// <summary>
      /// A string returning important licence info, e.g. to add license info to product key, i.e. without the signature,
      /// license ID, product key, user count, support info.
      /// </summary>
      public string BasicLicenseInfo
      {
         get
         {
            var result = new MSLicenseV3();
            result.FromString(ToString());
            result.Remove("$");
            result.Remove("PK");
            result.Remove("NU");
            result.Remove("SD");
            result.Remove("SL");
            return result.ToString();
         }
      }

      /// <summary>
      /// Retrieves an attribute as nullable integer value, or returns null if attribute is missing
      /// or is not convertible to integer type.
      /// </summary>
      /// <param name="attribute">Attribute name</param>
      private int? GetInt(string attribute)
      {
         var value = Get(attribute);
         return value.ToInt();
      }

      /// <summary>
      /// Adds an attribute having a nullable integer value. If <c>null</c> is passed the attribute is removed.
      /// </summary>
      /// <param name="attribute">Attribute name</param>
      /// <param name="value">Value</param>
      private void SetInt(string attribute, int? value)
      {
         if (value != null)
         {
            Set(attribute, value.Value.ToString());
         }
         else
         {
            Set(attribute, null);
         }
      }

      /// <summary>
      /// Retrieves an attribute as nullable datetime value, or returns null if attribute is missing
      /// or is not convertible to datetime type.
      /// </summary>
      /// <param name="attribute">Attribute name</param>
      private DateTime? GetDateTime(string attribute)
      {
         var str = Get(attribute);
         if (str == null)
         {
            return null;
         }
         else
         {
            DateTime ret;
            if (DateTime.TryParseExact(str, "yy/M/d", CultureInfo.InvariantCulture, DateTimeStyles.None, out ret))
            {
               return ret;
            }
            else
            {
               return null;
            }
         }
      }

      /// <summary>
      /// Adds an attribute having a nullable datetime value. If <c>null</c> is passed the attribute is removed.
      /// </summary>
      /// <param name="attribute">Attribute name</param>
      /// <param name="value">Value</param>
      private void SetDateTime(string attribute, DateTime? value)
      {
         if (value != null)
         {
            Set(attribute, value.Value.ToString("yy/M/d", CultureInfo.InvariantCulture));
         }
         else
         {
            Set(attribute, null);
         }
      }

      /// <summary>
      /// Verifies if the license is valid (signature, host, version, expiry date).
      /// </summary>
      public ValidateLicenseResult ValidateLicense()
      {
         return ValidateLicense("LICENSE_VERIFICATION_KEY_PLACEHOLDER", DateTime.Now);
      }

      private ValidateLicenseResult ValidateLicense(string encryptionKey, DateTime currentDay)
      {
         // Verify signature
         if (!VerifySignature(encryptionKey) && !VerifyTrialProductKey())
         {
            return ValidateLicenseResult.InvalidSignature;
         }
         if (LicenseType != "MSL3")
         {
            return ValidateLicenseResult.FormatError;
         }
         if (LicenseID == null)
         {
            return ValidateLicenseResult.FormatError;
         }
         if (MachineName != null && String.Compare(Environment.MachineName, MachineName, StringComparison.InvariantCultureIgnoreCase) != 0)
         {
            return ValidateLicenseResult.HostnameDoesNotMatch;
         }
         if (ProductName != "RalviRio Server")
         {
            return ValidateLicenseResult.FormatError;
         }
         var tmpProductKey = ProductKey;
         if (string.IsNullOrEmpty(tmpProductKey) || (ProductKeyUtils.ValidateProductKeyChecksum(tmpProductKey) == false))
         {
            return ValidateLicenseResult.InvalidProductKey;
         }
         if ( ProductVersion != MSEnv.AppVersion )
         {
            return ValidateLicenseResult.VersionDoesNotMatch;
         }
         if (CustomerName == null)
         {
            return ValidateLicenseResult.FormatError;
         }
         if (ValidFrom != null)
         {
            if (currentDay.Date < ValidFrom.Value)
            {
               return ValidateLicenseResult.LicenseNotYetStarted;
            }
         }
         if (ValidTo != null)
         {
            if (currentDay.Date > ValidTo.Value)
            {
               return ValidateLicenseResult.LicenseExpired;
            }
         }
         return ValidateLicenseResult.LicenseValid;
      }

      private bool VerifyTrialProductKey()
      {
         var result = false;
         var productKey = ProductKey;
         if (productKey != null)
         {
            if (ProductKeyUtils.TryGetProductKeyType(productKey, out var productKeyType , out var productKeyDateBuffer) == true)
            {
               if (productKeyType == 'T') // Trial key
               {
                  var trialKeyExpires = ProductKeyUtils.TryGetDateFromBuffer(productKeyDateBuffer);
                  if (trialKeyExpires.HasValue)
                  {
                     var excident = new[]
                                       {
                                          "LT", "LID", "PK", "PN", "PV",
                                          "CN", "MN", "VF", "VT", "NU"
                                       };
                     // Ensure that all available properties are in our set
                     foreach (var prop in Keys)
                     {
                        if (Array.IndexOf(excident, prop) == -1)
                        {
                           return false;
                        }
                     }
                     if (ValidFrom.HasValue && ValidTo.HasValue)
                     {
                        if (ValidTo.Value.Date == trialKeyExpires.Value.Date)
                        {
                           if (MaxNamedUsers.HasValue == false || (MaxNamedUsers.HasValue && MaxNamedUsers.Value == 500))
                           {
                              result = true;
                           }
                        }
                     }
                  }
               }
            }
         }
         return result;
      }

      public static MSLicenseV3 GetServerFreeLicense()
      {
         return new MSLicenseV3()
                   {
                      LicenseID = "SERVER-FREE",
                      ProductName = "RalviRio Server Free",
                      CustomerName = "RalviRio Server Free",
                      ProductKey = "FREE"
                   };
      }

      public static MSLicenseV3 GetServerTrialLicense()
      {
         return new MSLicenseV3()
         {
            LicenseID = "SERVER-TRIAL",
            ProductName = "RalviRio Server Trial",
            CustomerName = "RalviRio Server Trial",
            ProductKey = "TRIAL"
         };
      }

      public bool IsServerTrialProductKey
      {
         get
         {
            char productKeyType;
            byte[] productKeyDateBuffer;
            return (ProductName == "RalviRio Server") && ProductKeyUtils.TryGetProductKeyType(ProductKey, out productKeyType, out productKeyDateBuffer) && (productKeyType == 'T');
         }
      }

      public enum ValidateLicenseResult
      {
         LicenseValid,
         InvalidSignature,
         FormatError,
         HostnameDoesNotMatch,
         VersionDoesNotMatch,
         LicenseNotYetStarted,
         LicenseExpired,
         InvalidProductKey,
      }
   }
}
