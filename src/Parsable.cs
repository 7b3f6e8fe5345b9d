/// <summary>
/// Parses to an object, reports a parse error and exposes a ParseId.
/// </summary>
public interface Parsable
{
	object Parse();
	string ParseError();
	string ParseId { get; }
}
