using RalviRio.Common.Types;
using RalviRio.Core;
using System.IO;
using System.Net;

/// <summary>
/// Setup download handler of the Service Provider Edition
/// </summary>
internal sealed class ServiceProviderDownloadHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public ServiceProviderDownloadHandler(ServiceClient2 serviceClient)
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
        // This handler is only relevant to SPE
        if (ServiceClient.ProductType != ProductType.ServiceProviderEdition)
        {
            context.WriteResponse404NotFound();
            return;
        }

        if (context.RequestHttpMethod != "GET")
        {
            context.WriteResponse404NotFound();
            return;
        }

        string path;
        string filename;
        string requestPath = FolderPath.FromPath(context.RequestVPath);

        switch (requestPath)
        {
            case "download/client":
                path = MSSetupLocation.ClientSetupLocation;
                break;

            case "download/outlook-add-in":
                path = MSSetupLocation.OutlookAddinSetupLocation;
                break;

            case "download/gpo-templates":
                path = MSSetupLocation.GroupPolicyDefinitions;
                break;

            default:
                path = null;
                break;
        }

        if (path == null || !File.Exists(path))
        {
            context.WriteResponse404NotFound();
            return;
        }

        filename = Path.GetFileName(path);

        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            context.WriteResponseFileDownload((int)HttpStatusCode.OK, filename, stream);
        }
    }

    #endregion
}
