using Newtonsoft.Json;

/// <summary>
/// Container for access token data provided by Microsoft.
/// </summary>
internal sealed class TokenInformation
{
    /// <summary>
    /// JWT identity token with information about the user.
    /// </summary>
    [JsonProperty("id_token",                                       NullValueHandling = NullValueHandling.Ignore)]
    public string IdentityToken { get; set; }
    /// <summary>
    /// JWT access token for use with third party services.
    /// </summary>
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }
    /// <summary>
    /// Duration of validity of the access token in seconds.
    /// Usually 1 hour.
    /// </summary>
    [JsonProperty("expires_in")]
    public int AccessTokenLifetime { get; set; }
    /// <summary>
    /// Type of access token (e.g. Bearer)
    /// </summary>
    [JsonProperty("token_type")]
    public string TokenType { get; set; }
    /// <summary>
    /// OAuth 2.0 refresh token used to trade for new access tokens.
    /// </summary>
    [JsonProperty("refresh_token",                                  NullValueHandling = NullValueHandling.Ignore)]
    public string RefreshToken { get; set; }
    /// <summary>
    /// JWT signature algorithm.
    /// </summary>
    [JsonProperty("alg",                                            NullValueHandling = NullValueHandling.Ignore)]
    public string Algorithm { get; set; }
}
