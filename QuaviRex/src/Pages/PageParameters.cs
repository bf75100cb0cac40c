/*
 * Holds named values for a page in a string-keyed dictionary whose values are strings, longs or
 * other boxed objects. Booleans are stored as long 1 or 0, so the typed getters, equality and
 * hashing all see `true` and `1L` as the same value. The typed getters check for the key first and
 * fall back to a caller default, while the indexer reads the dictionary directly. Equality and
 * hashing compare contents rather than identity, so two instances built separately with the same
 * pairs match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QuaviRex.Pages
{
    public class PageParameters
    {
        private const string TAG = "PageParameters";

        public Dictionary<string, object> Parameters = new Dictionary<string, object>();

        /// <summary>
        /// Reports 0 when the dictionary field has been set to null, because the field is public
        /// and can be replaced.
        /// </summary>
        public int Count
        {
            get
            {
                if (Parameters == null)
                {
                    return 0;
                }
                return Parameters.Count;
            }
        }

        public PageParameters()
        {
        }

        /// <summary>
        /// Copies every pair through Add with replacement on, which gives a shallow copy: the
        /// values are shared references. A null source gives an empty instance.
        /// </summary>
        public PageParameters(PageParameters parameters)
        {
            if (parameters != null)
            {
                Add(parameters);
            }
        }


        public PageParameters(string sName, string sValue)
        {
            Parameters.Add(sName, sValue);
        }

        public PageParameters(string sName, long lValue)
        {
            Parameters.Add(sName, lValue);
        }

        /// <summary>
        /// Stored as a long so that GetLong and Equals treat it like any other number.
        /// </summary>
        public PageParameters(string sName, bool bValue)
        {
            Parameters.Add(sName, (long)(bValue ? 1 : 0));
        }

        /// <summary>
        /// The Add overloads assign through the indexer, so an existing name is overwritten instead
        /// of throwing, unlike the constructors' Parameters.Add.
        /// </summary>
        public void Add(string sName, string sValue)
        {
            Parameters[sName] = sValue;
        }

        public void Add(string sName, long lValue)
        {
            Parameters[sName] = lValue;
        }

        public void Add(string sName, bool bValue)
        {
            Parameters[sName] = (long)(bValue ? 1 : 0);
        }

        public void Add(PageParameters parameters)
        {
            Add(parameters, true);
        }

        /// <summary>
        /// When bReplaceExisting is false, only names absent here are copied. For example, merging
        /// {a=2, b=3} into {a=1} gives {a=1, b=3}.
        /// </summary>
        public void Add(PageParameters parameters, bool bReplaceExisting)
        {
            if (parameters != null)
            {
                foreach (string sParam in parameters.Parameters.Keys)
                {
                    if (bReplaceExisting == true || !Parameters.ContainsKey(sParam))
                    {
                        Parameters[sParam] = parameters[sParam];
                    }
                }
            }
        }

        public void Remove(string sName)
        {
            if (Parameters.ContainsKey(sName))
            {
                Parameters.Remove(sName);
            }
        }

        /// <summary>
        /// A stored value that is not a string, such as a long, yields null rather than sDefault.
        /// </summary>
        public string GetString(string sName, string sDefault = null)
        {
            if (!Parameters.ContainsKey(sName))
            {
                return sDefault;
            }
            return Parameters[sName] as string;
        }

        /// <summary>
        /// Converts a long, bool, int or numeric string into a long. Any other stored type returns
        /// lDefault.
        /// </summary>
        public long GetLong(string sName, long lDefault = 0)
        {
            long lValue = lDefault;
            if (Parameters.ContainsKey(sName))
            {
                if (Parameters[sName] is long)
                {
                    lValue = (long)Parameters[sName];
                }
                else if (Parameters[sName] is bool)
                {
                    lValue = (bool)Parameters[sName] ? 1 : 0;
                }
                else if (Parameters[sName] is Int32)
                {
                    lValue = (Int32)Parameters[sName];
                }
                else
                if (Parameters[sName] is string)
                {
                    string s = Parameters[sName] as string;
                    // The parse failure is logged with the name and the raw text.
                    if (!long.TryParse(s, out lValue))
                    {
                        Log.e(TAG, "GetLong(" + sName + ") failed to parse as a long: " + s);
                    }
                }
            }

            return lValue;
        }

        /// <summary>
        /// Only a stored value of exactly 1 reads as true. For example, a stored 2 or "2" gives
        /// false, and a missing name gives bDefault.
        /// </summary>
        public bool GetBool(string sName, bool bDefault = false)
        {
            return GetLong(sName, bDefault ? 1 : 0) == 1;
        }

        public T GetEnum<T>(string sName, T defaultValue) where T : Enum
        {
            T Value = defaultValue;
            if (Parameters.ContainsKey(sName))
            {
                object o = Parameters[sName];
                if (o is T)
                {
                    Value = (T)o;
                }
                else
                {
                    // Enum.ToObject accepts integral values such as the stored longs. A string or
                    // other non-integral value makes it throw.
                    Value = (T)Enum.ToObject(typeof(T), o);
                }
            }

            return Value;
        }


        public bool Contains(string sName)
        {
            return Parameters.ContainsKey(sName);
        }

        /// <summary>
        /// Unlike the Get methods, reading a missing name here throws KeyNotFoundException.
        /// </summary>
        public object this[string parameter]
        {
            get { return Parameters[parameter]; }
            set { Parameters[parameter] = value; }
        }


        public override bool Equals(object obj)
        {
            bool bMatches = false;
            if (obj == null || !(obj is PageParameters))
                return false;

            PageParameters other = obj as PageParameters;
            // Once the counts are equal, finding every key of this instance in the other proves
            // the key sets are identical.
            if (other.Count != this.Count)
            {
                return false;
            }

            bMatches = true;

            // first, check if all objects match
            foreach (string skey in this.Parameters.Keys)
            {
                if (!other.Contains(skey))
                {
                    bMatches = false;
                    break;
                }
                object o1 = this[skey];
                object o2 = other[skey];
                if ((o1 == null && o2 != null) || (o1 != null && o2 == null))
                {
                    bMatches = false;
                    break;
                }

                if (o1 != null && o2 != null)
                {
                    // Boxed Equals is type-sensitive, so a long 1 and an int 1 under the same name
                    // do not match.
                    if (!o1.Equals(o2))
                    {
                        bMatches = false;
                        break;
                    }
                }
            }
            return bMatches;
        }

        public override int GetHashCode()
        {
            // Each pair's key and value hashes are combined with XOR, then added. Addition is
            // order-independent, so equal contents give equal hashes whatever the insertion order.
            // The unchecked block lets the sum wrap around.
            int hashCode = 0;
            if (Parameters != null)
            {
                foreach (KeyValuePair<string, object> kv in Parameters)
                {
                    unchecked
                    {
                        hashCode += kv.Key.GetHashCode() ^ (kv.Value == null ? 0 : kv.Value.GetHashCode());
                    }
                }
            }
            return hashCode;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (Parameters != null)
            {
                foreach (string skey in Parameters.Keys)
                {
                    object o = Parameters[skey];
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }
                    // Produces output such as "[id=5] [mode=edit]", in the dictionary's
                    // enumeration order.
                    sb.Append("[" + skey + "=" + (o == null ? "null" : "" + o.ToString()) + "]");
                }
            }
            return sb.ToString();
        }
    }
}
