// Other names the client's connectors give helpers they compile from the server's files (one source each).
// EwsClient writes MIME content with the server's base64 encoder, EwsMailbox its report text with the quoted-printable one.
global using Base64Encoder = App.Ranges.Base64Encoder;
global using QuotedPrintableEncoder = App.Ranges.QuotedPrintableEncoder;
// EwsClient sets the certificate check of one web request through the server's ServerCertificateHooks.
global using CertificateValidationHelper = global::ServerCertificateHooks;
// The e-mail account wizard finishes a Thunderbird autoconfig result through ThunderbirdAutoConfig2 (ThunderbirdAutoDiscover).
global using ThunderbirdAutoDiscover = global::ThunderbirdAutoConfig2;
