/// <summary>
/// Callback that receives the sender and the name of the changed property.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
