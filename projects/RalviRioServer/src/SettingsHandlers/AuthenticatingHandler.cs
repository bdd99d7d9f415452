/*
 * Base class for request handlers that set the thread cultures, authenticate the caller and then
 * hand the request to a subclass's WrappedProcessRequest. The explicit AuthHandler.ProcessRequest
 * runs the whole sequence. It sets the culture first, then takes a handle from the "Keep" cookie
 * or the "handle" query value and checks it with the service. If there is no valid handle, it
 * obtains one by Basic or Negotiate authentication, chosen from the first path segment. A failed
 * attempt ends in a 401 or a redirect, signalled by AuthenticationChallengeException. A valid
 * handle brackets the subclass call with InitiateTask and FinalizeTask. Templates are loaded with
 * include expansion and placeholders, including culture JSON from CreateEnvironmentInfo that
 * depends on the cultures set earlier.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web;
using System.Net;
using System.IO;
using RalviRio;
using RalviRio.Core;
using App.Http;
using Backup;
using Caching;
using Logging;
using MimeEntities;
using PathUtils;
using RemoteDispatch;
using Rendering;
using Security.Authentication;

namespace SettingsHandlers
{
  /// <summary>
  /// Subclasses implement WrappedProcessRequest and may override AuthenticationRequired and
  /// HandleException; every instance is bound to the BackupSource given to the constructor.
  /// </summary>
  public abstract class AuthenticatingHandler : AuthHandler
  {

    #region construction / variables

    /// <summary>
    /// Read once from MSEnv when the type initialises; it appears in realm names, resource paths
    /// and the UrlContainsAppVersion test.
    /// </summary>
    public static string AppVersion = MSEnv.AppVersion;

    /// <summary>
    /// Dictionary for converting .NET short date patterns to client date patterns
    /// </summary>
    public static readonly Dictionary<string, string> DatePatternMap = new Dictionary<string, string>();

    private BackupSource _service;

    /// <summary>
    /// Matching uses StartsWith in this order, so "zh-cn" and "zh-hk" must stay before "zh": an
    /// Accept-Language entry "zh-CN" hits index 15 before plain "zh" is tried.
    /// </summary>
    private static readonly string[] _uiLanguages = new string[] { "en", "de", "cs", "es", "fr", "it", "ja", "nl", "pt", "tr", "pl", "hu", "ru", "sl", "ko", "zh-cn", "zh-hk", "zh" };

    /// <summary>
    /// Keys are .NET ShortDatePattern values and values are client patterns that pad single-digit
    /// fields and drop trailing dots, e.g. "d.M.yyyy" becomes "dd.MM.yyyy"; indexer assignment lets
    /// a repeated key overwrite instead of throwing.
    /// </summary>
    static AuthenticatingHandler()
    {
      #region DatePatternMap
      DatePatternMap["dd.MM.yyyy"] = "dd.MM.yyyy";
      DatePatternMap["d.M.yyyy"] = "dd.MM.yyyy";
      DatePatternMap["M/d/yyyy"] = "M/d/yyyy";
      DatePatternMap["MM/dd/yyyy"] = "MM/dd/yyyy";
      DatePatternMap["yyyy-MM-dd"] = "yyyy-MM-dd";
      DatePatternMap["dd/MM/yyyy"] = "dd/MM/yyyy";
      DatePatternMap["d/M/yyyy"] = "dd/MM/yyyy";
      DatePatternMap["dd-MMM-yy"] = "dd-MMM-yy";
      DatePatternMap["dd-MM-yyyy"] = "dd-MM-yyyy";
      DatePatternMap["d.M.yy"] = "dd.MM.yy";
      DatePatternMap["dd.MM.yyyy."] = "dd.MM.yyyy";
      DatePatternMap["d. M. yyyy"] = "dd. MM. yyyy";
      DatePatternMap["yyyy.MM.dd."] = "yyyy.MM.dd";
      DatePatternMap["dd.MM.yy"] = "dd.MM.yy";
      DatePatternMap["d. M. yy"] = "dd. MM. yy";
      DatePatternMap["d/M/yy"] = "dd/MM/yy";
      DatePatternMap["d-MMM-yy"] = "dd-MMM-yy";
      DatePatternMap["d-MM-yy"] = "dd-MM-yy";
      DatePatternMap["dd-M-yy"] = "dd-MM-yy";
      DatePatternMap["d/M/yy"] = "dd/MM/yy";
      DatePatternMap["d/M/yyyy"] = "dd/MM/yyyy";
      DatePatternMap["yyyyMMdd"] = "yyyyMMdd";
      DatePatternMap["yyyy/MM/dd"] = "yyyy/MM/dd";
      DatePatternMap["dd/MM/yy"] = "dd/MM/yy";
      DatePatternMap["yyyy.MM.dd"] = "yyyy.MM.dd";
      DatePatternMap["d-M-yyyy"] = "dd-MM-yyyy";
      #endregion
    }

    /// <summary>
    /// The handler cannot run without a service, so a null service is rejected at construction.
    /// </summary>
    public AuthenticatingHandler(BackupSource service)
    {
      if (service == null)
        throw new ArgumentNullException("httpService");

      _service = service;
    }

    protected BackupSource Service
    {
      get { return _service; }
    }

    #endregion construction / variables

    #region abstract


    abstract public void WrappedProcessRequest(RequestContext context);

    #endregion abstract

    #region common functions


    protected virtual bool AuthenticationRequired
    {
      get { return true; }
    }

    /// <summary>
    /// The first path segment picks the product prefix, e.g. "Archive/..." gives "RalviRio
    /// Archive/" plus AppVersion; no segment or an unknown one falls back to the Server prefix. It
    /// reads RequestContext.Current, so it only works while a request is being served.
    /// </summary>
    public string ResourceBasePath
    {
      get
      {
        string[] toplevels = RequestContext.Current.FilePaths;
        if (toplevels.Length > 0)
        {
          if (toplevels[0] == "RalviRio")
            return "RalviRio Server/" + AppVersion;
          else if (toplevels[0] == "Archive")
            return "RalviRio Archive/" + AppVersion;
          else if (toplevels[0] == "Proxy")
            return "RalviRio Proxy/" + AppVersion;
        }
        return "RalviRio Server/" + AppVersion;
      }
    }

    /// <summary>
    /// Setup requests (first segment "Proxy") get the Basic-Proxy realm whatever scheme is passed.
    /// ProcessRequest uses the Anonymous realm as the base of its login redirect.
    /// </summary>
    public string GetAuthenticationRealm(AuthenticationSchemes authenticationScheme)
    {
      if (IsSetupRequest)
        return "Basic-Proxy/" + AppVersion;

      switch (authenticationScheme)
      {
        case AuthenticationSchemes.Negotiate:
          return "Negotiate-RalviRio/" + AppVersion;

        case AuthenticationSchemes.Basic:
          return "Basic-RalviRio/" + AppVersion;

        default:
          return "Anonymous-RalviRio/" + AppVersion;
      }
    }

    protected bool UrlContainsAppVersion(RequestContext request)
    {
      return request.PathAndQuery.Contains(AppVersion);
    }


    /// <summary>
    /// The cookie is scoped to "/", so later requests anywhere on the server send it back and
    /// ProcessRequest can reuse the handle without authenticating again.
    /// </summary>
    protected void SetCookie(RequestContext request, MSBinaryString handle)
    {
      Cookie kec = new Cookie("Keep", handle.ToString(), "/");
      request.ResponseCookies.Add(kec);
    }


    /// <summary>
    /// UI culture comes from the MSCLang cookie or, failing that, from the first Accept-Language
    /// entry (in client order) that starts with a supported prefix; "en-US" yields "en". The
    /// formatting culture comes separately from MSCCult or the process culture.
    /// </summary>
    private void SetCultureInfo(RequestContext request)
    {
      // HTTP accept languages
      string uiCultureName = request.GetCookie("MSCLang");
      if (uiCultureName == null)
      {
        string[] acceptHeaders = request.UserLanguages;
        if (acceptHeaders != null)
        {
          foreach (string acceptHeader in acceptHeaders)
          {
            // Entries shorter than two characters cannot match any prefix and are skipped.
            if (acceptHeader != null && acceptHeader.Length >= 2)
            {
              for (int i = 0; i < _uiLanguages.Length; i++)
              {
                if (acceptHeader.StartsWith(_uiLanguages[i], StringComparison.OrdinalIgnoreCase))
                {
                  uiCultureName = _uiLanguages[i];
                  break;
                }
              }
              if (uiCultureName != null)
                break;
            }
          }
        }

        // Only a header-derived "es" is widened to "es-ES"; a cookie value of "es" is used
        // unchanged.
        if (uiCultureName == "es")
          uiCultureName = "es-ES";

        if (uiCultureName == null)
          uiCultureName = "en";
      }

      if (uiCultureName == null)
        uiCultureName = "en";

      try
      {
        // CultureInfo throws for unknown names, such as a bad cookie value, so the request falls
        // back to English rather than failing.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCultureName);
      }
      catch
      {
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
      }

      CultureInfo processCulture = RalviRio.Core.MSEnv.ProcessCulture;

      // English UI on a German process culture switches formatting to en-GB, so English pages
      // don't show German day names or date patterns.
      if (uiCultureName != null && uiCultureName.StartsWith("en", StringComparison.Ordinal) && processCulture.Name.StartsWith("de", StringComparison.Ordinal))
        processCulture = new CultureInfo("en-GB");

      // A culture cookie overrides the process culture, including the en-GB substitution; an
      // invalid name falls back to the process culture.
      string cultureName = request.GetCookie("MSCCult");
      if (cultureName == null)
      {
        Thread.CurrentThread.CurrentCulture = processCulture;
      }
      else
      {
        try
        {
          Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureName);
        }
        catch
        {
          Thread.CurrentThread.CurrentCulture = processCulture;
        }
      }
    }

    /// <summary>
    /// Returns null when credentials are missing, when the scheme is neither Basic nor Negotiate,
    /// or when anything throws; the caller turns null into a 401. The client name falls back to the
    /// User-Agent when the header is absent.
    /// </summary>
    private MSBinaryString? Authenticate(RequestContext request, AuthenticationSchemes authenticationScheme)
    {
      try
      {
        string clientName = DelimitedText.Decode(request.Headers["CBIAgentClientName"]) ?? request.UserAgent;

        string userDomain = DelimitedText.Decode(request.Headers["CBIAgentUserDomainName"]);
        if (authenticationScheme == AuthenticationSchemes.Basic)
        {
          string authUserName = request.BasicUserName;
          string authPassword = request.BasicPassword;

          // Basic needs both name and password; the name is passed by ref, so the service may
          // replace it.
          if (authUserName != null && authPassword != null)
          {
            return Service.AuthenticateUser("CBIAgent", ref authUserName, authPassword, null, null, clientName, userDomain);
          }
        }
        else if (authenticationScheme == AuthenticationSchemes.Negotiate)
        {
          string userSid = request.UserSid;
          if (userSid != null)
          {
            string authUserName = null;
            
            // Negotiate identifies the user by the SID stored on the dispatch context before the
            // call, with no user name or password.
            DispatchContext.Current.UserSid = request.UserSid;
            return Service.AuthenticateUser("CBIAgent", ref authUserName, null, null, null, clientName, userDomain);
          }
        }
      }
      catch (Exception ex)
      {
        // Failures are logged and swallowed so the caller answers 401 instead of the generic 500
        // error script.
        Log.LogExceptionOptionally("AuthenticateErrorByRequest", ex);
      }
      return null;
    }


    protected string LoadTemplate(string resource)
    {
      return LoadTemplate(resource, null);
    }

    /// <summary>
    /// Reads a UTF-8 resource under res/MailObject/Export/ line by line, trimming trailing
    /// whitespace. With a section such as "de", only lines between "#--LOCALE--de-START" and
    /// "#--LOCALE--de-END" are kept. Without a section every line is kept, because a read line
    /// never equals the null markers. Marker lines themselves are dropped.
    /// </summary>
    protected string LoadTemplate(string resource, string localizedSection)
    {
      string text;

      byte[] textb = ResourceEncoder.GetResourceBytes("res/MailObject/Export/" + resource);
      MemoryStream textms = new MemoryStream(textb);
      string acceptLabel = null;
      string notaccepLabel = null;
      bool touse = true;
      if (localizedSection != null)
      {
        acceptLabel = string.Format("#--LOCALE--{0}-START", localizedSection);
        notaccepLabel = string.Format("#--LOCALE--{0}-END", localizedSection);
        touse = false;
      }
      StringBuilder mb = new StringBuilder();
      using (StreamReader reader = new StreamReader(textms, Encoding.UTF8))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          line = line.TrimEnd();
          if (line == acceptLabel)
          {
            touse = true;
          }
          else if (line == notaccepLabel)
          {
            touse = false;
          }
          else if (touse)
          {
            // The include name runs up to the first space and is loaded recursively without a
            // section; its lines already end with newlines, so Append adds none.
            if (line.StartsWith("#include ", StringComparison.Ordinal))
            {
              string resn = line.Substring("#include ".Length);
              int spacen = resn.IndexOf(' ');
              if (spacen != -1)
              {
                resn = resn.Substring(0, spacen);
              }
              mb.Append(LoadTemplate(resn, null));
              continue;
            }

            line = line.Replace("%SERVERNAME%", ResourceBasePath);
            // The environment JSON is built only for lines that contain the placeholder.
            if (line.Contains("%SERVERCONFIG%"))
              line = line.Replace("%SERVERCONFIG%", CreateEnvironmentInfo().ToJson());
            mb.AppendLine(line);
          }
        }
      }
      text = mb.ToString();

      return text;
    }

    /// <summary>
    /// Builds JSON text by hand from the current thread cultures, so it must run after
    /// SetCultureInfo. FirstDayOfWeek is the DayOfWeek number, with Sunday as 0.
    /// </summary>
    public EnvironmentInfo CreateEnvironmentInfo()
    {
      CultureInfo ci = Thread.CurrentThread.CurrentCulture;
      CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
      StringBuilder sb = new StringBuilder();

      string culture = ci.Name.ToLowerInvariant();
      string uiCulturen = uiCulture.Name.ToLowerInvariant();

      sb.AppendLine("{ \"CultureName\": \"" + HtmlEncoder.JsonEncode(culture) + "\",");
      sb.AppendLine("\"UICultureName\": \"" + HtmlEncoder.JsonEncode(uiCulturen) + "\",");
      // ServerName is not JSON-encoded; it is built only from fixed prefixes and AppVersion.
      sb.AppendLine("\"ServerName\": \"" + ResourceBasePath + "\",");
      
      string[] days = ci.DateTimeFormat.DayNames;
      sb.Append("\"DayNames\": [");
      for (int i = 0; i < days.Length; i++)
      {
        if (i != 0)
          sb.Append(", ");
        sb.Append("\""+ HtmlEncoder.JsonEncode(days[i]) + "\"");
      }
      sb.AppendLine("],");

      string[] adays = ci.DateTimeFormat.AbbreviatedDayNames;
      sb.Append("\"AbbreviatedDayNames\": [");
      for (int i = 0; i < adays.Length; i++)
      {
        if (i != 0)
          sb.Append(", ");
        sb.Append("\"" + HtmlEncoder.JsonEncode(adays[i]) + "\"");
      }
      sb.AppendLine("],");

      string[] months = ci.DateTimeFormat.MonthNames;
      sb.Append("\"MonthNames\": [");
      for (int i = 0; i < months.Length; i++)
      {
        if (i != 0)
          sb.Append(", ");
        sb.Append("\"" + HtmlEncoder.JsonEncode(months[i]) + "\"");
      }
      sb.AppendLine("],");

      sb.AppendLine("\"FirstDayOfWeek\": " + ((int)ci.DateTimeFormat.FirstDayOfWeek) +",");
      string localDate;
      // A pattern missing from the map becomes ISO "yyyy-MM-dd"; en-US "M/d/yyyy" is in the map
      // and maps to itself.
      if (!DatePatternMap.TryGetValue(ci.DateTimeFormat.ShortDatePattern, out localDate))
        localDate = "yyyy-MM-dd";
      sb.AppendLine("\"ShortDatePattern\": \"" + HtmlEncoder.JsonEncode(localDate) + "\" }");

      return new TextResult(sb.ToString());
    }
    #endregion common functions

    void AuthHandler.ProcessRequest(RequestContext request)
    {
      try
      {
        SetCultureInfo(request);

        if (AuthenticationRequired)
        {
          MSBinaryString? handle;
          handle = null;
          bool mustDispose = false;
          bool ownsHandle = false;

          // In large body mode no cookie is set, and a handle created here by authentication is
          // closed when the request ends.
          bool isLargeRequest = request.QueryString["bodymode"] == "large" || request.Headers["X-MS-Enc-BodyMode"] == "large";

          string cookie = request.GetCookie("Keep");
          if (cookie != null)
          {
            // An unparsable cookie is ignored, so the query-string handle is tried next.
            try
            {
              handle = new MSBinaryString(cookie);
            }
            catch { }
          }

          if (!handle.HasValue)
          {
            string keepHandle = request.QueryString["handle"];
            if (keepHandle != null)
            {
              try
              {
                handle = new MSBinaryString(keepHandle);
                // A handle from the query string is later copied into the Keep cookie.
                mustDispose = true;
              }
              catch { }
            }
          }

          // A handle the service rejects is dropped so that fresh authentication is attempted.
          if (handle.HasValue && !Service.AuthenticateUserExternalHandle(handle.Value, true))
            handle = null;

          if (!handle.HasValue && request.FilePaths.Length > 0)
          {
            // The first letter of the first path segment selects the scheme: "basic/..." means
            // Basic, "negotiate/..." means Negotiate, anything else means Anonymous.
            char authChar = request.FilePaths[0][0];
            AuthenticationSchemes authenticationScheme;

            if (authChar == 'b') // because of "Basic"
              authenticationScheme = AuthenticationSchemes.Basic;
            else if (authChar == 'n') // because of "Negotiate"
              authenticationScheme = AuthenticationSchemes.Negotiate;
            else
              authenticationScheme = AuthenticationSchemes.Anonymous;

            if (authenticationScheme == AuthenticationSchemes.Basic || authenticationScheme == AuthenticationSchemes.Negotiate)
            {
              handle = Authenticate(request, authenticationScheme);

              if (!handle.HasValue)
              {
                // The exception passes the generic catch below, so the 401 response is not
                // replaced by the error script.
                request.RespondUnauthorized();
                throw new AuthenticationChallengeException();
              }
              mustDispose = true;
              ownsHandle = true;
            }
          }

          if (!handle.HasValue)
          {
            // Sends the client to the anonymous realm, carrying the original path and query
            // URL-encoded in "r".
            string r = request.PathAndQuery;
            string f = GetAuthenticationRealm(AuthenticationSchemes.Anonymous) + "&r=" + HttpUtility.UrlEncode(r);
            request.RespondRedirect(f);
            throw new AuthenticationChallengeException();
          }

          // Handles that came from the cookie already exist client-side, so only query-string or
          // freshly authenticated handles are written back.
          if (mustDispose && !isLargeRequest)
          {
            SetCookie(request, handle.Value);
          }

          // The nested finally blocks run FinalizeTask whenever InitiateTask succeeded, even if
          // the subclass throws. An owned handle in large mode is closed even if InitiateTask
          // fails. Outside large mode an owned handle stays open because the cookie refers to it.
          try
          {
            Service.InitiateTask(handle.Value);
            try
            {
              WrappedProcessRequest(request);
            }
            finally
            {
              Service.FinalizeTask();
            }
          }
          finally
          {
            if (ownsHandle)
            {
              if (isLargeRequest)
              {
                Service.CloseExternalHandle(handle.Value);
              }
            }
          }
        }
        else
        {
          // Handlers that need no authentication skip all handle work.
          Service.FinalizeTask();
          WrappedProcessRequest(request);
        }
      }
      catch (AuthenticationChallengeException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(ex, request);
      }
    }

    /// <summary>
    /// The message comes from ExceptionClassifier and is script-encoded into the oops.js template.
    /// SERVERCONFIG is replaced with an empty object instead of culture data. The answer is a 500
    /// with a JavaScript body.
    /// </summary>
    protected virtual void HandleException(Exception ex, RequestContext context)
    {
      string message;
      bool needsshow;
      ExceptionClassifier.GetMessages(ex, out message, out needsshow);

      string data = LoadTemplate("Common/js/oops.js");
      data = data.Replace("/*SERVERCONFIG*/", "{}");
      data = data.Replace("/*MSG*/", HtmlEncoder.ScriptEncode(message));

      context.Respond(500, "text/javascript", data);
    }

    /// <summary>
    /// The token has the form "#-PARAMETER-(name)", so name "id" replaces every "#-PARAMETER-(id)";
    /// a null value becomes empty.
    /// </summary>
    protected static void ReplaceTemplateToken(ref string data, string name, string val)
    {
      data = data.Replace("#-PARAMETER-(" + name + ")", val ?? string.Empty);
    }

    /// <summary>
    /// Uses the service's cached entry when ContentCache accepts it; otherwise the entry is
    /// disposed and cleared, then reloaded from the message stream, which is disposed once loading
    /// is done.
    /// </summary>
    public MessageResource GetMessageResource(int selIndex, long taskHandle)
    {
      FileReference fileReference;
      CacheEntry cacheEntry;
      
      Service.GetAPIConfigurationFromRecord(selIndex, taskHandle, true, true, out fileReference, out cacheEntry);

      if (!ContentCache.IsValid(cacheEntry))
      {
        DisposeHelper.DisposeAndClear<CacheEntry>(ref cacheEntry);
        using (MSMemoryStream stream = Service.GetMessageStream(selIndex, taskHandle, false))
        {
          cacheEntry = ContentCache.Load(stream);
        }
      }

      IMessageInfo messageInfo = new MessageInfo(selIndex, taskHandle, cacheEntry);
      return new MessageResource(fileReference, messageInfo, cacheEntry);
    }


    /// <summary>
    /// An absent cookie or an unknown time zone id falls back to the server's internal local zone.
    /// </summary>
    public static MSTimeZoneInfo GetRequestTimeZone(RequestContext request)
    {
      string s = request.GetCookie("MSCTimeZone");
      if (s != null)
      {
        MSTimeZoneInfo client = MSTimeZoneInfo.GetTimeZoneById(s);
        if (client != null)
          return client;
      }

      return MSTimeZoneInfo.InternalLocalTimeZone;
    }

    public bool IsSetupRequest
    {
      get
      {
        string[] toplevels = RequestContext.Current.FilePaths;
        // Tolerates a null or empty path list, returning false.
        return toplevels != null && toplevels.Length >= 1 && toplevels[0] == "Proxy";
      }
    }
  }
}
