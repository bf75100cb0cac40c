using System;
using System.Collections.Generic;
using QuaviRex.Extensions;

namespace QuaviRex.Options
{
    /// <summary>
    /// Choice of event emoji; Value is a 1-based position in the list, and Name is the emoji text,
    /// blank for "no emoji".
    /// </summary>
    public class EmojiOption : BaseOption<long>
    {
        public EmojiOption(string sName, long oValue)
            : base(sName, oValue)
        {
        }

        public static List<EmojiOption> All
        {
            get
            {
                var results = new List<EmojiOption>();
                long lIndex = 1;
                var original = "📅📞🤝☑";
                var emojiList = App.Prefs.Events.EmojiCustomList;

                // Each built-in emoji missing from the custom list is prepended, so the built-ins
                // are always offered without the preference having to be edited.
                foreach (var emoji in original.AllEmojis())
                {
                    if (!emojiList.Contains(emoji))
                    {
                        emojiList = emoji + emojiList;
                    }
                }

                // The blank "no emoji" entry always comes first with value 1; real emojis are
                // numbered from 2 in list order.
                results.Add(new EmojiOption("", lIndex++));
                // Add the custom emoji list
                foreach (var emoji in emojiList.AllEmojis())
                {
                    results.Add(new EmojiOption(emoji, lIndex++));
                }
                return results;
            }
        }

        /// <summary>
        /// Matching is on Name with invariant case-insensitive comparison; a null list or a blank
        /// emoji always counts as not on the list.
        /// </summary>
        public static bool IsEmojiOnList(List<EmojiOption> list, string sEmoji)
        {
            if (list == null) { return false; }
            if (string.IsNullOrWhiteSpace(sEmoji)) { return false; }
            bool bOnList = false;
            foreach (var emoji in list)
            {
                if (string.Equals(emoji.Name, sEmoji, StringComparison.InvariantCultureIgnoreCase))
                {
                    bOnList = true;
                    break;
                }
            }
            return bOnList;
        }

        // Make sure emoji is on the list by adding it to the list and or overwriting a blank emoji.
        public static void VerifyEmojiOnList(List<EmojiOption> list, string sEmoji)
        {
            if (list == null) { return; }
            if (string.IsNullOrWhiteSpace(sEmoji)) { return; }
            if (IsEmojiOnList(list, sEmoji))
            { return; }

            bool bIncludesBlank = false;
            // A list whose count is a perfect square is taken to carry a trailing blank filler,
            // e.g. 16 items for a 4x4 grid; 15 or 17 items are taken to have none.
            var iGridSquare = (int)Math.Sqrt(list.Count);
            if ((iGridSquare * iGridSquare) == list.Count)
            {
                bIncludesBlank = true;
            }

            // Go backwards to find last emoji in non-blank
            bool bReplaced = false;
            // The new emoji goes right after the last non-blank entry, with that entry's value
            // plus one, so trailing blanks stay behind it.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (!string.IsNullOrWhiteSpace(list[i].Name))
                {
                    var lValue = list[i].Value;
                    list.Insert(i + 1, new EmojiOption(sEmoji, ++lValue));
                    bReplaced = true;
                    break;
                }
            }

            // With no non-blank entry at all, the emoji is appended after the last value, or gets
            // value 1 on an empty list.
            if (!bReplaced)
            {
                long lValue = 0;
                if (list.Count > 0)
                {
                    lValue = list[list.Count - 1].Value;
                }
                list.Add(new EmojiOption(sEmoji, ++lValue));
            }

            if (bIncludesBlank)
            {
                if (bReplaced)
                {
                    // The last item became an actual emoji
                    // Blank is at the end so remove it from the list
                    if (string.IsNullOrWhiteSpace(list[list.Count - 1].Name))
                    {
                        // Dropping the trailing blank keeps the count at the square, e.g. 16 items
                        // plus an insert gives 17, and removing the blank returns to 16.
                        list.RemoveAt(list.Count - 1);
                    }
                }
            }
            else
            {
                // List does not need blank
                // We have replaced or added an emoji so we are good!
            }
        }
    }
}
