/*
 * What an archived message still needs from the client that archived it (the server's name; the
 * client calls it MessageRequiredAction).
 */
public enum RequiredAction
{
	None,
	Import,
	Move,
	MoveDone
}
