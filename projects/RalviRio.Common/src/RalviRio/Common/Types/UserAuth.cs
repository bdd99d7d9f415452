/*
 * Two user sign-in modes, numbered implicitly: Integrated is 0 and DirectoryServices is 1.
 */
namespace RalviRio.Common.Types
{
  public enum UserAuth
  { 
    Integrated, // integrated authentication
    DirectoryServices // directory service authentication
  };
}
