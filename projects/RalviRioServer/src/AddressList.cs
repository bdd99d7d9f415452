// FileGroup2 holds a MIME entity's From/To/Sender as an AddressList: EmailValidator gives them as a
// list of IMailAddress. One list, two names.
global using AddressList = System.Collections.Generic.List<RalviRio.Common.Mail.IMailAddress>;
