using UnityEngine;

/// <summary>
/// Marks a string field as a dialog (localization) key, as Stage and WeaponGroup use it.
/// </summary>
public class DialogKeyAttribute : PropertyAttribute
{
}
