// Names the client's worker base (ProfileWorker, WorkerResult) uses for classes that stand in Common under another name.
global using UserMessageList = global::MessageList2;
global using ExceptionHelper = global::ExceptionFormatter;
