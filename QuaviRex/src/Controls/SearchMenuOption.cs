/*
 * Plain data item for a search menu: an ID, a display name and a separate SelectedName, set
 * together by the three-argument constructor or one at a time through the properties.
 */
namespace QuaviRex.Controls
{
    public class SearchMenuOption
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string SelectedName { get; set; }

        public SearchMenuOption()
        {
        }

        public SearchMenuOption(long iD, string name, string selectedName) : this()
        {
            ID = iD;
            Name = name;
            SelectedName = selectedName;
        }
    }
}
