/*
 * Empty marker attribute for serialized fields that adds no members.
 */
using UnityEngine;

public class LevelAttribute : PropertyAttribute
{
}
