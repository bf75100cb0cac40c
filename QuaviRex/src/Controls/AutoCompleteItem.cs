/*
 * An autocomplete list entry that holds up to three text lines plus any payload in Item. Entries
 * sort line by line, ignoring case under the invariant culture, and the hash sums the three lines'
 * hashes and ignores Item.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace QuaviRex.Controls
{
	public class AutoCompleteItem : IComparable<AutoCompleteItem>
	{
		public string Line1 { get; set; }

		public string Line2 { get; set; }

		public string Line3 { get; set; }

		public object Item = null;

		public AutoCompleteItem()
		{
		}

		public AutoCompleteItem(string sLine1, string sLine2 = null, string sLine3 = null)
		{
			Line1 = sLine1;
			Line2 = sLine2;
			Line3 = sLine3;
		}

		public override int GetHashCode()
		{
			// A null line adds 0; if the sum overflows, unchecked arithmetic simply wraps it to
			// another int.
			return 0 +
				(Line1 == null ? 0 : Line1.GetHashCode()) +
				(Line2 == null ? 0 : Line2.GetHashCode()) +
				(Line3 == null ? 0 : Line3.GetHashCode());
		}

		public int CompareTo(AutoCompleteItem other)
		{
			// Line2 and Line3 only break ties, and a null line sorts before any string, so (null,
			// "b") comes before ("a", null).
			int i = String.Compare(Line1, other.Line1, StringComparison.InvariantCultureIgnoreCase);
			if (i == 0)
				i = String.Compare(Line2, other.Line2, StringComparison.InvariantCultureIgnoreCase);
			if (i == 0)
				i = String.Compare(Line3, other.Line3, StringComparison.InvariantCultureIgnoreCase);

			return i;
		}
	}
}
