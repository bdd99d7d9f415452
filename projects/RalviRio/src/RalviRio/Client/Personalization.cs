using RalviRio.Common.Types;
using System;

namespace RalviRio.Client;

/// <summary>
/// Provides functionality for name personalization.
/// </summary>
public static class Personalization
{
    /// <summary>
    /// Gets the name to display within user interface messages.
    /// </summary>
    public static string GetName()
    {
        if (ProductInfo.ProductType == ProductType.Home)
        {
            return ClientContext.Current.StoreGetGlobalProperty("public.personalization.name");
        }

        UserInfo userInfo = ClientContext.Current.UserInfo;
        if (!string.IsNullOrEmpty(userInfo.FullName))
        {
            return userInfo.FullName;
        }

        if (!userInfo.UserName.StartsWith("$", StringComparison.Ordinal))
        {
            return userInfo.UserName;
        }

        return "";
    }

    /// <summary>
    /// Tests whether or not the user is able to set the name.
    /// </summary>
    public static bool CanSetName() => ProductInfo.ProductType == ProductType.Home;

    /// <summary>
    /// Sets the name of the user in the RalviRio Server when using RalviRio Home.
    /// </summary>
    /// <returns>
    /// Returns <see langword="true"/> if the personalization name has been successfully set.
    /// Possible reasons for further returning <see langword="false"/> are that the name cannot be changed because of license limitations on other products.
    /// </returns>
    public static bool SetName(string? value)
    {
        if (CanSetName())
        {
            ClientContext.Current.StoreSetGlobalProperty("public.personalization.name", value, null);
            return true;
        }
        return false;
    }
}
