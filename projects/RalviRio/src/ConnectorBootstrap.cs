/// <summary>
/// Registers the exception analyzers of MapiExceptionAnalyzer, Pop3Mailbox and ImapMailbox with
/// ExceptionHelper, then stores the given Exchange autodiscover service in the static
/// ExchangeServiceHolder.Intf.
/// </summary>
internal static class ConnectorBootstrap
{
    public static void Initialize(IExchangeAutoDiscover exchangeAutodiscover)
    {
        ExceptionHelper.Register(new ExceptionHelper.AnalyzerDelegate(MapiExceptionAnalyzer.AnalyzeMapiException));
        ExceptionHelper.Register(new ExceptionHelper.AnalyzerDelegate(Pop3Mailbox.AnalyzeException));
        ExceptionHelper.Register(new ExceptionHelper.AnalyzerDelegate(ImapMailbox.AnalyzeException));
        ExchangeServiceHolder.Intf = exchangeAutodiscover;
    }
}
