using System.Collections.Generic;

namespace QuaviRex.Options
{
    /// <summary>
    /// One entry of a picker: the text shown (Name) and the value stored (Value). Two options are
    /// equal when their values are, whatever their names.
    /// </summary>
    public class BaseOption<T>
    {
        public string Name { get; set; }
        public T Value { get; protected set; }
        public string Description { get; set; }
        public object Tag { get; set; }

        public BaseOption(string sName, T value)
            : this(sName, value, null, null)
        {
        }

        public BaseOption(string sName, T value, string sDescription)
            : this(sName, value, sDescription, null)
        {
        }

        public BaseOption(string sName, T value, string sDescription, object oTag)
        {
            Name = sName;
            Value = value;
            Description = sDescription;
            Tag = oTag;
        }

        /// <summary>
        /// The first option of the list holding value, or null.
        /// </summary>
        public static BaseOption<T> FindByValue(IEnumerable<BaseOption<T>> options, T value)
        {
            if (options == null)
                return null;

            foreach (BaseOption<T> option in options)
            {
                if (option != null && EqualityComparer<T>.Default.Equals(option.Value, value))
                    return option;
            }
            return null;
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            BaseOption<T> other = obj as BaseOption<T>;
            if (other == null)
                return false;
            return EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return (Value == null) ? 0 : Value.GetHashCode();
        }
    }

    /// <summary>
    /// An option shown with a picture next to its name.
    /// </summary>
    public class BaseImageOption<T> : BaseOption<T>
    {
        public System.Windows.Media.ImageSource Image { get; set; }

        public BaseImageOption(string sName, T value, System.Windows.Media.ImageSource image)
            : base(sName, value)
        {
            Image = image;
        }
    }
}
