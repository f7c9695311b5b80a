/*
 * Turns an enum type T into pairs of int and display text, and back, by reflecting over its public
 * static fields and reading DisplayTextAttribute and PrivateAttribute on each. Every Translate and
 * EnumToList overload funnels into the three-argument Translate, which builds the whole map.
 * GetDisplayText looks up the text for one value, and GetValue reverses the lookup by scanning
 * Translate's default output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TaskTools.Attributes;

namespace TaskTools.Utilities
{
    internal static class EnumTranslator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Dictionary<int, string> Translate<T>()
        {
            return Translate<T>(true);
        }


        /// <summary>
        /// Leaves private members out like Translate does, but keeps the fields in their reflected
        /// order instead of sorting them by text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<KeyValuePair<int, string>> EnumToList<T>()
        {
            return Translate<T>(string.Empty, true, false).ToList();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Dictionary<int, string> Translate<T>(bool checkPrivate)
        {
            return Translate<T>(string.Empty, checkPrivate);
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Dictionary<int, string> Translate<T>(string defaultText, bool checkPrivate)
        {
            return Translate<T>(defaultText, checkPrivate, true);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Dictionary<int, string> Translate<T>(string defaultText, bool checkPrivate, bool sorting)
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();
            Dictionary<int, string> tempDict = new Dictionary<int, string>();
            // A non-empty defaultText goes in at key -1 ahead of the members, so an enum member
            // whose value is -1 would hit the same key in dict.Add and throw.
            if (!string.IsNullOrEmpty(defaultText))
                dict.Add(-1, defaultText);
            Type type = typeof(T);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField))
            {
                if (field.FieldType != typeof (T))
                    continue;
                bool ok = true;
                string displayText = string.Empty;
                T value = (T)field.GetValue(type);

                object[] attributes;
                attributes = field.GetCustomAttributes(typeof(DisplayTextAttribute), true);
                // Without a DisplayTextAttribute the text falls back to ToString, which for an
                // enum is the member name.
                displayText = attributes.Length > 0 ? ((DisplayTextAttribute)attributes[0]).Text : value.ToString();
                if (checkPrivate)
                {
                    attributes = field.GetCustomAttributes(typeof(PrivateAttribute), true);
                    if (attributes.Length > 0)
                    {
                        ok = !((PrivateAttribute)attributes[0]).IsPrivate;
                    }
                }

                if (ok)
                {
                    // Convert.ToInt32 throws OverflowException for a value outside the int range,
                    // such as a uint member above int.MaxValue.
                    int key = Convert.ToInt32(value);
                    // When two members share a number, the first field returned keeps the key and
                    // any later alias is ignored.
                    if (!tempDict.ContainsKey(key))
                    {
                        tempDict.Add(key, displayText);
                    }
                }
            }
            if (sorting)
            {
                // Orders the entries by display text with the default string comparer, so "Alpha"
                // lands before "Beta" whatever their numbers are.
                foreach (var kvp in tempDict.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value))
                    dict.Add(kvp.Key, kvp.Value);
            }
            else
            {
                foreach (var kvp in tempDict.ToDictionary(x => x.Key, x => x.Value))
                    dict.Add(kvp.Key, kvp.Value);
            }
            return dict;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetDisplayText<T>(T value)
        {
            string text = string.Empty;
            Type type = typeof(T);
            // Matches fields by value equality and skips the private check, so private members
            // still get their text. A value with no matching field, such as an undefined number,
            // returns an empty string.
            FieldInfo field = type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField).FirstOrDefault(fieldInfo => fieldInfo.GetValue(type).Equals(value));
            if (field != null)
            {
                T val = (T)field.GetValue(type);
                if (val != null)
                {
                    object[] objects = field.GetCustomAttributes(typeof(DisplayTextAttribute), true);
                    if (objects.Length > 0)
                    {
                        text = ((DisplayTextAttribute)objects[0]).Text;
                    }
                    else
                    {
                        text = val.ToString();
                    }
                }
            }
            return text;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetValue<T>(string item)
        {
            var dic = Translate<T>();
            foreach (var kvp in dic)
            {
                // Uses an exact, case-sensitive match against the sorted map that leaves private
                // members out, so both private members and unknown text return -1.
                if (kvp.Value == item)
                    return kvp.Key;
            }
            return -1;
        }
    }
}
