/*
 * Exposes a contact's name parts as a WPF user control: first, middle and last name, prefix,
 * suffix, a file-as name, a nickname and a full name. Each is a string dependency property that
 * defaults to null. The properties are independent of one another, and nothing here builds
 * FullName or FileAs from the other parts, so whoever sets them must keep them consistent. Unlike
 * ChatMessageEntryControl, the constructor does not make the control its own data context, so it
 * keeps whatever data context it inherits from its parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for ContactNameParts.xaml
    /// </summary>
    public partial class ContactNameParts : UserControl
    {
        private const string TAG = "ContactNameParts";


        /// <summary>
        /// Each wrapper below only forwards to GetValue and SetValue. WPF bindings and styles
        /// bypass the wrappers, so any logic added to a setter would not run for bound values.
        /// </summary>
        public static readonly DependencyProperty FirstNameProperty = DependencyProperty.Register("FirstName", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string FirstName
        {
            get { return (string)GetValue(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }

        public static readonly DependencyProperty MiddleNameProperty = DependencyProperty.Register("MiddleName", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string MiddleName
        {
            get { return (string)GetValue(MiddleNameProperty); }
            set { SetValue(MiddleNameProperty, value); }
        }

        public static readonly DependencyProperty LastNameProperty = DependencyProperty.Register("LastName", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string LastName
        {
            get { return (string)GetValue(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }


        public static readonly DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        public static readonly DependencyProperty SuffixProperty = DependencyProperty.Register("Suffix", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string Suffix
        {
            get { return (string)GetValue(SuffixProperty); }
            set { SetValue(SuffixProperty, value); }
        }


        /// <summary>
        /// Set independently of the name parts, with no default built from them.
        /// </summary>
        public static readonly DependencyProperty FileAsProperty = DependencyProperty.Register("FileAs", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string FileAs
        {
            get { return (string)GetValue(FileAsProperty); }
            set { SetValue(FileAsProperty, value); }
        }


        public static readonly DependencyProperty NicknameProperty = DependencyProperty.Register("Nickname", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string Nickname
        {
            get { return (string)GetValue(NicknameProperty); }
            set { SetValue(NicknameProperty, value); }
        }

        /// <summary>
        /// Stored as given and not recomputed when the individual parts change.
        /// </summary>
        public static readonly DependencyProperty FullNameProperty = DependencyProperty.Register("FullName", typeof(string), typeof(ContactNameParts), new PropertyMetadata(null));
        public string FullName
        {
            get { return (string)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }



        public ContactNameParts()
        {
            // Loads the markup, and every property stays null until it is set or bound.
            InitializeComponent();
        }
    }
}
