using RalviRio.Core;
using System.IO;
using System.Net;

/// <summary>
/// Outlook addin /setup-download API handler
/// </summary>
internal sealed class OutlookSetupDownloadHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public OutlookSetupDownloadHandler(ServiceClient2 serviceClient)
        : base(serviceClient)
    { }

    #endregion

    #region IHttpHandler members

    /// <summary>
    /// This handler does not require authentication.
    /// </summary>
    protected override bool AuthenticationRequired
    {
        get { return false; }
    }

    /// <summary>
    /// Actual implementation of the handler. Usually called by the non-virtual ProcessRequest method.
    /// </summary>
    public override void WrappedProcessRequest(HttpRequestContext context)
    {
        string filename = "RalviRioOutlookAddinSetup-" + MSEnv.AppVersion + ".msi";
        string path = System.IO.Path.Combine(System.IO.Path.Combine(MSEnv.AppDir, "Setup-" + MSEnv.AppVersion), filename);

        if (System.IO.File.Exists(path))
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                context.WriteResponseFileDownload((int)HttpStatusCode.OK, filename, stream);
            }
        }
        else
        {
            context.WriteResponse404NotFound();
        }
    }

    #endregion
}
