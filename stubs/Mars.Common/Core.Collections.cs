// Stand-in for the host library's event arguments that carry one value.
using System;

namespace Mars.Common.Core.Collections
{
    public class EventArgs<T> : EventArgs
    {
        public T Data { get; set; }
    }
}
