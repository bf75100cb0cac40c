using System.Collections.Generic;
using System.Linq;

namespace QuaviRex.Controls
{
    /// <summary>
    /// One place as the events store it (loc* columns): name, company, postal parts, the map
    /// pictures and the coordinates.
    /// </summary>
    public class LocationInfo
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public int MapType { get; set; }
        public string MapFile { get; set; }
        public string MapFileOther { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public LocationInfo Clone()
        {
            return (LocationInfo)MemberwiseClone();
        }

        /// <summary>
        /// The address as text: company, street, "city, state zip" and country, on separate lines
        /// with bMultiLine or joined with ", ". bIncludeName puts the name first.
        /// </summary>
        public string GetLocationText(bool bIncludeName, bool bMultiLine)
        {
            List<string> parts = new List<string>();
            if (bIncludeName)
                parts.Add(Name);
            parts.Add(Company);
            parts.Add(Street);

            string sCityLine = string.Join(", ", new[] { City, State }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
            if (!string.IsNullOrWhiteSpace(Zip))
                sCityLine = (sCityLine + " " + Zip.Trim()).Trim();
            parts.Add(sCityLine);
            parts.Add(Country);

            return string.Join(bMultiLine ? "\r\n" : ", ", parts.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }

        public override string ToString()
        {
            return GetLocationText(true, false);
        }
    }
}
