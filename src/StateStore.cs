/*
 * Holds one static Hashtable shared across the process.
 */
using System.Collections;

internal class StateStore
{
	/// <summary>
	/// Starts null until something assigns it.
	/// </summary>
	internal static Hashtable Entries;
}
