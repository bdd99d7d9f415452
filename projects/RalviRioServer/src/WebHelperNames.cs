// Web access calls the common JSON/HTML text helpers FileNameHelper2 (JsonEncode, ConvertPlainTextToHtml, BuildQueryString,
// CloneNameValueCollection): one class, two names.
global using FileNameHelper2 = global::JsonHelper;
