/// <summary>
/// A batch profile with a list of users to include or exclude.
/// </summary>
internal interface IUserListOption
{
}
