using System.Globalization;

using QuaviRex.Helpers;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Locations typed as decimal degrees or as degrees, minutes and seconds, and the distance
	/// between two of them.
	/// </summary>
	public class GpsHelperTests
	{
		[Theory]
		[InlineData("(40.712778, -74.005833)")]
		[InlineData("N 40° 42' 46\" W 74° 0' 21\"")]
		[InlineData("40 42.7667 N 74 0.35 W")]
		public void LocationTextGivesThePoint(string sText)
		{
			Assert.True(GpsHelper.IsGpsString(sText));
			GpsHelper.GpsLocation location = GpsHelper.GpsLocation.ParseLocation(sText) ?? GpsHelper.GpsLocationDMS.ParseLocation(sText).GetGpsLocation();

			Assert.Equal(40.7128, location.Latitude, 3);
			Assert.Equal(-74.0058, location.Longitude, 3);
		}

		// Typed dots are decimal points on a machine whose culture writes decimal commas, and its
		// own decimal commas still read.
		[Fact]
		public void DottedDecimalsUnderACommaCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");

				GpsHelper.GpsLocation location = GpsHelper.GpsLocation.ParseLocation("(40.712778, -74.005833)");
				Assert.Equal(40.7128, location.Latitude, 3);
				Assert.Equal(-74.0058, location.Longitude, 3);

				location = GpsHelper.GpsLocation.ParseLocation("40,712778 -74,005833");
				Assert.Equal(40.7128, location.Latitude, 3);
				Assert.Equal(-74.0058, location.Longitude, 3);

				location = GpsHelper.GpsLocationDMS.ParseLocation("40 42.7667 N 74 0.35 W").GetGpsLocation();
				Assert.Equal(40.7128, location.Latitude, 3);
				Assert.Equal(-74.0058, location.Longitude, 3);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		// A zero coordinate, too few parts, or a first letter other than N or S is no location.
		[Theory]
		[InlineData("0, -74.006")]
		[InlineData("12 Main Street")]
		[InlineData("W 74 0 21 N 40 42 46")]
		public void OtherTextIsNoLocation(string sText)
		{
			Assert.False(GpsHelper.IsGpsString(sText));
		}

		[Fact]
		public void DistanceAndDegreesMinutesSeconds()
		{
			GpsHelper.GpsLocation location = new GpsHelper.GpsLocation(-74.005833, -40.712778);

			Assert.Equal(111.226, GpsHelper.GetDistance(new GpsHelper.GpsLocation(5, 10), new GpsHelper.GpsLocation(5, 11)), 3);
			Assert.Equal(-1, GpsHelper.GetDistance(location, null));
			Assert.Equal("S 40° 42' 46.001\" W 74° 0' 20.999\"", location.GetGpsLocationDMS().ToString().Replace(',', '.'));
		}
	}
}
