using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;

namespace SmsAssistant
{
    /// <summary>
    /// A display copy of a stored Person, with its picture loaded and a selection flag.
    /// </summary>
    public class PersonEntity : INotifyPropertyChanged
    {
        private bool isCheck;

        public PersonEntity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersonEntity"/> class.
        /// </summary>
        /// <param name="pe">The pe.</param>
        public PersonEntity(Person pe)
        {
            // pe.Pic_uri must not be null, because Contains is called on it below.
            DisplayName = pe.PersonName;
            PhoneNumbers = pe.MobileNumber;
            Pic_uri = pe.Pic_uri;
            GroupName = pe.Groupname;

            // A path containing "Images/people" stands for the bundled default picture; any other
            // path is read as a file in isolated storage.
            if (pe.Pic_uri.Contains("Images/people"))
            {
                Picture = new BitmapImage(new Uri(MainPage.DefaultImge, UriKind.Relative));
            }
            else
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Open throws when the file is missing, so every non-default Pic_uri
                    // must name an existing file.
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(pe.Pic_uri,
                        FileMode.Open,
                        file))
                    {
                        Picture = new BitmapImage();
                        Picture.SetSource(stream);
                    }
                }
            }
        }

        public string GroupName
        {
            get;
            set;
        }

        public bool IsCheck
        {
            get { return isCheck; }
            set
            {
                if (isCheck != value)
                {
                    isCheck = value;
                    NotifyPropertyChanged("IsCheck");
                }
            }
        }

        public int PersonID { get; set; }

        /// <summary>
        /// Gets or sets the phone numbers.
        /// </summary>
        /// <value>The phone numbers.</value>
        public string PhoneNumbers { get; set; }

        public string DisplayName { get; set; }

        public string EmailAddresses { get; set; }

        public BitmapImage Picture { get; set; }

        public string Pic_uri { get; set; }

        /// <summary>
        /// Gets the char spell code.
        /// </summary>
        /// <param name="CnChar">The cn char.</param>
        /// <returns></returns>
        public static string GetCharSpellCode(string CnChar)
        {
            // Codes 65 to 90 and 97 to 122 are ASCII A to Z and a to z, so a Latin first letter
            // comes back upper-cased. An empty string throws here because CnChar[0] is read before
            // any length check.
            if ((CnChar[0] > 64 && CnChar[0] < 91) || (CnChar[0] > 96 && CnChar[0] < 123)) return CnChar.ToUpper()[0].ToString();
            long iCnChar;
            GB2312Encoding gb = new GB2312Encoding();
            byte[] ZW = gb.GetBytes(CnChar);

            // Only a single non-letter ASCII character encodes to one byte, and it goes under
            // "#", e.g. "5" gives "#".
            if (ZW.Length == 1)
            {
                return "#";
            }

            int i1 = ZW[0];
            int i2 = ZW[1];

            // The first two bytes form one number, e.g. bytes 0xB0, 0xA1 give 176 * 256 + 161 =
            // 45217, which falls in the first range and returns "A".
            iCnChar = i1 * 256 + i2;

            // Each range maps to one initial, and no range yields I, U or V. Codes outside every
            // range fall through to "#", e.g. "12" gives 49 * 256 + 50 = 12594.
            if ((iCnChar >= 45217 && iCnChar <= 45252)) return "A";
            else if ((iCnChar >= 45253 && iCnChar <= 45760)) return "B";
            else if ((iCnChar >= 45761 && iCnChar <= 46317)) return "C";
            else if ((iCnChar >= 46318 && iCnChar <= 46825)) return "D";
            else if ((iCnChar >= 46826 && iCnChar <= 47009)) return "E";
            else if ((iCnChar >= 47010 && iCnChar <= 47296)) return "F";
            else if ((iCnChar >= 47297 && iCnChar <= 47613)) return "G";
            else if ((iCnChar >= 47614 && iCnChar <= 48118)) return "H";
            else if ((iCnChar >= 48119 && iCnChar <= 49061)) return "J";
            else if ((iCnChar >= 49062 && iCnChar <= 49323)) return "K";
            else if ((iCnChar >= 49324 && iCnChar <= 49895)) return "L";
            else if ((iCnChar >= 49896 && iCnChar <= 50370)) return "M";
            else if ((iCnChar >= 50371 && iCnChar <= 50613)) return "N";
            else if ((iCnChar >= 50614 && iCnChar <= 50621)) return "O";
            else if ((iCnChar >= 50622 && iCnChar <= 50905)) return "P";
            else if ((iCnChar >= 50906 && iCnChar <= 51386)) return "Q";
            else if ((iCnChar >= 51387 && iCnChar <= 51445)) return "R";
            else if ((iCnChar >= 51446 && iCnChar <= 52217)) return "S";
            else if ((iCnChar >= 52218 && iCnChar <= 52697)) return "T";
            else if ((iCnChar >= 52698 && iCnChar <= 52979)) return "W";
            else if ((iCnChar >= 52980 && iCnChar <= 53640)) return "X";
            else if ((iCnChar >= 53689 && iCnChar <= 54480)) return "Y";
            else if ((iCnChar >= 54481 && iCnChar <= 55289)) return "Z";
            return "#";
        }

        /// <summary>
        /// Gets the first name key.
        /// </summary>
        /// <param name="person">The person.</param>
        /// <returns></returns>
        public static string GetFirstNameKey(PersonEntity person)
        {
            // The key depends only on the leading character of DisplayName, and for a Chinese
            // character on its two encoded bytes.
            return GetCharSpellCode(person.DisplayName);
        }

        /// <summary>
        /// Compares the by first name.
        /// </summary>
        /// <param name="obj1">The obj1.</param>
        /// <param name="obj2">The obj2.</param>
        /// <returns>- 排序 +</returns>
        public static int CompareByFirstName(object obj1, object obj2)
        {
            PersonEntity pe1 = (PersonEntity)obj1;
            PersonEntity pe2 = (PersonEntity)obj2;

            // string.CompareTo uses the current culture and compares whole names. A null
            // DisplayName on obj1 throws NullReferenceException.
            int comparedKey = pe1.DisplayName.CompareTo(pe2.DisplayName);
            return comparedKey;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One section of the grouped list; Key is a single character from ContactsData.Groups.
    /// </summary>
    public class PersonGroup : List<PersonEntity>
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has items.
        /// </summary>
        /// <value><c>true</c> if this instance has items; otherwise, <c>false</c>.</value>
        public bool HasItems
        {
            get
            {
                return base.Count > 0;
            }
        }

        /// <summary>
        /// Gets the color of the item.
        /// </summary>
        /// <value>The color of the item.
        /// </value>
        public string ItemColor
        {
            get
            {
                // A colour string for binding: highlighted when the group has members, gray when
                // it is empty.
                if (base.Count > 0)
                    return "#FF47D5DE";
                else
                    return "Gray";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersonGroup"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        public PersonGroup(string key)
        {
            Key = key;
        }
    }

    /// <summary>
    /// Always holds 27 groups in the order "#", then A to Z, whether or not they have members.
    /// </summary>
    public class ContactsData : List<PersonGroup>
    {
        private static readonly string Groups = "#ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private Dictionary<string, PersonGroup> groups;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsData"/> class.
        /// </summary>
        /// <param name="personlist">The personlist.</param>
        public ContactsData(List<PersonEntity> personlist)
        {
            // An empty list is rejected with an exception, so callers must check the count first.
            if (personlist.Count() == 0) throw new System.Exception("数据为空");
            // Sorts the caller's list in place. Because people are then added in this order, each
            // group ends up sorted by name.
            personlist.Sort(PersonEntity.CompareByFirstName);
            // generate the data
            groups = new Dictionary<string, PersonGroup>();

            foreach (char c in Groups)
            {
                PersonGroup pg = new PersonGroup(c.ToString());
                Add(pg);
                // The dictionary and this list hold the same PersonGroup objects, so adding
                // through the dictionary fills the list itself.
                groups[c.ToString()] = pg;
            }

            foreach (PersonEntity person in personlist)
            {
                // The key is always one of the 27 names in Groups.
                groups[PersonEntity.GetFirstNameKey(person)].Add(person);
            }
        }

        /// <summary>
        /// SeletAll 
        /// </summary>
        /// <returns></returns>
        public String SeletAll()
        {
            var sb = new System.Text.StringBuilder();

            // Walks the groups in Groups order, so numbers are appended for the "#" group first,
            // then A to Z, each group in name order.
            for (int i = 0; i < Groups.Length; i++)
            {
                foreach (var person in groups[Groups[i].ToString()])
                {
                    person.IsCheck = true;
                    sb.Append(person.PhoneNumbers + ";");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// CancelAll
        /// </summary>
        public void CancelAll()
        {
            for (int i = 0; i < Groups.Length; i++)
            {
                foreach (var person in groups[Groups[i].ToString()])
                {
                    person.IsCheck = false;
                }
            }
        }


    }
}
