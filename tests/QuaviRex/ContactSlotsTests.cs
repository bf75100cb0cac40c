using System.Collections.Generic;
using System.Data;
using System.IO;
using QuaviRex.Database;
using Xunit;

using Converted = QuaviRex.Database.Contacts.ConvertedFields;
using F = QuaviRex.Database.Contacts.Fields;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// The edit pages' save step (Contacts.UpdateConvertedFields with the loaded record) on a stored contact
	/// with a work and a home phone and a work address, and the column positions of its custom slots.
	/// </summary>
	public class ContactSlotsTests
	{
		// A cleared work phone and work address leave no stale slot behind.
		[Fact]
		public void ClearedPhoneAndAddressEmptyTheirSlots()
		{
			var table = new DataTable();
			foreach (string sField in Converted.AllRawConvertedFields)
				table.Columns.Add(sField, sField.StartsWith("addrLat") || sField.StartsWith("addrLong") ? typeof(double)
					: sField.StartsWith("phoneLabel") || sField.StartsWith("addrLabel") || sField.StartsWith("addrMapType") ? typeof(long) : typeof(string));
			DataRow row = table.NewRow();
			foreach (DataColumn column in table.Columns)
				row[column] = column.DataType == typeof(string) ? "" : column.DataType == typeof(double) ? (object)0D : 0L;
			row[F.GetPhoneLabel(1)] = (long)Contacts.PhoneLabel.Work;
			row[F.GetPhoneValue(1)] = "111";
			row[F.GetPhoneLabel(2)] = (long)Contacts.PhoneLabel.Home;
			row[F.GetPhoneValue(2)] = "222";
			row[F.GetAddressLabel(1)] = (long)Contacts.AddressLabel.Work;
			row[F.GetAddressStreet(1)] = row[F.GetAddressFreeform(1)] = "1 Main St";
			table.Rows.Add(row);
			var contacts = new Contacts(null, new Database(Path.GetTempPath(), "unused.db"));
			contacts.AddConvertedFields(table);

			var values = new Dictionary<string, object> { { Converted.PhoneWork, "" }, { Converted.AddressStreetWork, "" } };
			contacts.UpdateConvertedFields(values, table.Rows[0]);

			Assert.Equal("222", values[F.GetPhoneValue(1)]);
			Assert.Equal((long)Contacts.PhoneLabel.None, values[F.GetPhoneLabel(2)]);
			Assert.Equal("", values[F.GetPhoneValue(2)]);
			Assert.Equal((long)Contacts.AddressLabel.None, values[F.GetAddressLabel(1)]);
			Assert.Equal("", values[F.GetAddressStreet(1)]);
		}

		// Custom slots 10 to 20 sit after userID in ALL_FIELDS, not after slot 9.
		[Fact]
		public void CustomSlotTenColumnsAreItsOwn()
		{
			Assert.Equal(F.GetCustomValue(10), F.ALL_FIELDS[F.GetCustomValueCol(10)]);
			Assert.Equal(F.GetCustomName(10), F.ALL_FIELDS[F.GetCustomNameCol(10)]);
		}
	}
}
