/*
 * Holds a non-empty caption that EnumTranslator reads from an enum field and shows in place of the
 * member name. It can mark any target once and is not inherited, and null or empty text throws
 * ArgumentException.
 */
using System;
using System.Runtime.CompilerServices;

namespace TaskTools.Attributes
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)] internal sealed class DisplayTextAttribute : Attribute
    {
        private readonly string _text;


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DisplayTextAttribute(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("text");
            }
            this._text = text;
        }


        internal string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._text;
            }
        }
    }
}
