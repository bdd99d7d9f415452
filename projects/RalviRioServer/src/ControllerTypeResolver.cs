/*
 * Hands Web API a fixed set of controller types from construction, so no assembly scanning takes
 * place.
 */
using System.Collections.Generic;
using System.Web.Http.Dispatcher;

internal sealed class ControllerTypeResolver : IHttpControllerTypeResolver
{
    private readonly ICollection<System.Type> controllerTypes;

    public ControllerTypeResolver(ICollection<System.Type> controllerTypes)
    {
        if (controllerTypes == null)
        {
            throw new System.ArgumentNullException("controllerTypes");
        }

        this.controllerTypes = controllerTypes;
    }

    /// <summary>
    /// The assemblies resolver is ignored; every call returns the same collection instance given to
    /// the constructor.
    /// </summary>
    public ICollection<System.Type> GetControllerTypes(IAssembliesResolver assembliesResolver)
    {
        return controllerTypes;
    }
}
