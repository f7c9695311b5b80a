/*
 * Abstract handle base whose subclasses must implement reference counting through AddRef.
 */
using System;

namespace OpenSSL.Core
{
    public abstract class BaseReference : Base
    {
        internal abstract void AddRef();

        internal BaseReference(IntPtr ptr, bool takeOwnership) : base(ptr, takeOwnership)
        {
        }
    }
}
