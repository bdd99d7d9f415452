// ConnectorRegistry.List names three connectors no file defines; the three Profile2-line connectors it does not name
// (whose profiles return them, so GetConnector must find them by internal name) stand in its places. The pairing only
// sets their order in the list.
global using MailFileConnector = global::MsgFileConnector;
global using MailArchiveConnector = global::FileSystemMultidropConnector;
global using ExchangeServerConnector = global::MultidropConnector;
// The MSG import profile's editor calls the connector of OutlookMsgImportSource (MsgFileConnector) OutlookMsgImportConnector.
global using OutlookMsgImportConnector = global::MsgFileConnector;
