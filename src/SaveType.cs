/*
 * Tests strings for one value type and converts them to and from that type.
 */
using System;

public interface SaveType
{
	bool IsType(string valueStr);
	Type GetValueType();
	object FromString(string valueStr);
	string ToString(object obj);
}
