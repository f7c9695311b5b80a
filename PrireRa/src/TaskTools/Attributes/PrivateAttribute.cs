/*
 * Marks a field as private; when EnumTranslator.Translate runs with checkPrivate set, a field
 * whose IsPrivate is true is left out, while false or no attribute keeps it.
 */
using System;
using System.Runtime.CompilerServices;

namespace TaskTools.Attributes
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)] internal sealed class PrivateAttribute : Attribute
    {
        private readonly bool _isPrivate;


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PrivateAttribute(bool isPrivate)
        {
            this._isPrivate = isPrivate;
        }


        internal bool IsPrivate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._isPrivate;
            }
        }
    }
}
