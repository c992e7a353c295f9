/*
 * Maps each EntryType to the byte size of one element, so an entry's element count times this size
 * gives its data length.
 */
using System;

namespace JpgTool 
{
	public static class EntryTypeExpansion
	{
		public static int Length(this EntryType type)
		{
			switch (type)
			{
				case EntryType.UByte:
				case EntryType.String:
				case EntryType.Byte:
				case EntryType.Undefined:
					return 1;
				case EntryType.UShort:
				case EntryType.Short:
					return 2;
				case EntryType.ULong:
				case EntryType.Long:
				case EntryType.Float:
					return 4;
				case EntryType.URational:
				case EntryType.Rational:
				case EntryType.Double:
					return 8;
				default:
					// Any other type code, such as an unknown value read from a file, throws here.
					throw new ArgumentOutOfRangeException(nameof(type));
			}
		}
	}
}
