/*
 * Top-bar entries that act only as separators, optionally given a placement after base
 * construction.
 */
namespace QuaviRex.Controls
{
    public class TopBarSeparatorOption : TopBarOption
    {
        public TopBarSeparatorOption(int id) : base(id)
        {
        }

        public TopBarSeparatorOption(int id, int placement) : base(id)
        {
            this.Placement = placement;
        }
    }
}
