/*
 * The licence as the server and the configuration program see it: whether a licence file exists,
 * whether its licence is genuine (usable: signature, format and product key check out) and whether
 * it is valid (usable, and also for this machine and version and within its dates). A licence that
 * is usable but not valid still lets the server start; archiving then refuses.
 */
using System;
using RalviRio.Common;

internal sealed class LicenseDetails
{
    private readonly bool _exists;
    private readonly MSLicenseV3 _license;
    private readonly MSLicenseV3.ValidateLicenseResult _validationResult;

    public LicenseDetails(bool exists, MSLicenseV3 license)
    {
        _exists = exists;
        _license = license;
        if (license != null)
        {
            _validationResult = license.ValidateLicense();
        }
    }

    public bool Exists
    {
        get { return _exists; }
    }

    public bool IsUsable
    {
        get
        {
            return _exists && _license != null &&
                _validationResult != MSLicenseV3.ValidateLicenseResult.InvalidSignature &&
                _validationResult != MSLicenseV3.ValidateLicenseResult.FormatError &&
                _validationResult != MSLicenseV3.ValidateLicenseResult.InvalidProductKey;
        }
    }

    public bool IsValid
    {
        get { return IsUsable && _validationResult == MSLicenseV3.ValidateLicenseResult.LicenseValid; }
    }

    public MSLicenseV3.ValidateLicenseResult ValidationResult
    {
        get { return _validationResult; }
    }

    public string ProductKey
    {
        get { return _license?.ProductKey; }
    }

    public string CustomerName
    {
        get { return _license?.CustomerName; }
    }

    public DateTime? SupportExpiryDate
    {
        get { return _license?.SupportExpiryDate; }
    }

    public int? MaxNamedUsers
    {
        get { return _license?.MaxNamedUsers; }
    }

    public bool IsTrialProductKey
    {
        get { return _license != null && _license.IsServerTrialProductKey; }
    }

    public bool EffectiveIsLimitedTrial
    {
        get { return _license != null && _license.EffectiveIsLimitedTrial; }
    }

    /// <summary>
    /// The whole licence as shown to the administrator, without its signature.
    /// </summary>
    public string Info
    {
        get { return _license?.DisplayInfo; }
    }

    public string BasicInfo
    {
        get { return _license?.BasicLicenseInfo; }
    }

    public string EqualityInfo
    {
        get { return _license?.EqualityInfo; }
    }
}
