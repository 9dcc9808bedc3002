/*
 * A MethodImplAttribute whose constructor ignores its options, so applying it records only its
 * presence.
 */
using System;

public sealed class MethodImplAttribute : Attribute
{
	public MethodImplAttribute(MethodImplOptions methodImplOptions)
	{
	}
}
