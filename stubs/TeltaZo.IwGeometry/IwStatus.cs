// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): IwStatus result codes and the
// kernel's exception type.
using System;

namespace TeltaZo.IwGeometry
{
    public enum IwStatus
    {
        SUCCESS = 0,
        FAILURE = 1,
        BAD = 2,
        IW_SUCCESS = SUCCESS,
        IW_FAILURE = FAILURE,
    }

    public class IwException : Exception
    {
        public IwException() { }

        public IwException(string message) : base(message) { }
    }
}
