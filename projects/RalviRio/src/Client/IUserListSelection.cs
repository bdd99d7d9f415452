/// <summary>
/// A batch profile that runs for a selection of the users.
/// </summary>
internal interface IUserListSelection
{
}
