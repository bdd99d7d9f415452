// Other names the server's files give mail-model helpers (one class each; these names point at it).
global using SubmitTime = global::ClientSubmitTimeHelper;
global using ServerAddress = global::HostPortAddress;
global using MessagePriority = RalviRio.Common.Types.MessageSearchCriteria.PriorityEnum;
