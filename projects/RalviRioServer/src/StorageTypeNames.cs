// One thing, two names: the file groups' recovery code calls MimeEntityRecord (where a MIME entity's
// header and content are stored) MimeEntityInfo.
global using MimeEntityInfo = global::MimeEntityRecord;
