/// <summary>
/// Chooses how pooled items are notified: not at all, through an interface or through messages.
/// </summary>
public enum PoolItemNotificationType
{
	None = 0,
	Interface = 1,
	SendMessage = 2,
	BroadcastMessage = 3,
}
