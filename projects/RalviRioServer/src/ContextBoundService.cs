	/// <summary>
	/// Adapts a controller that takes a context on every call into a plain IServiceController, by
	/// holding one context and passing it to each Ping, GetServiceStatus and ReloadBranding call.
	/// </summary>
	sealed class ContextBoundService< TContext >: IServiceController
	{
		public ContextBoundService( IContextualServiceController< TContext > impl, TContext context )
		{
			_impl = impl;
			_context = context;
		}

		void IServiceController.Ping()
		{
			_impl.Ping( _context );
		}

		ContextServiceStatus IServiceController.GetServiceStatus()
		{
			return _impl.GetServiceStatus( _context );
		}

		void IServiceController.ReloadBranding()
		{
			_impl.ReloadBranding( _context );
		}

		IContextualServiceController< TContext > _impl;
		TContext _context;
	}
